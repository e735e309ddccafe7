// Stand-ins for the outside servers: the game server, here a TCP server that echoes every byte back,
// and the service that tells a player's public address, here an HTTP server that answers each request
// with the caller's own address. Start: dotnet run --project stubs -- [gamePort] [addressPort]
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class GameServer
{
    private TcpListener listener;

    // The server's loops block on dedicated threads, which also keep their sockets alive.
    public GameServer(IPAddress ip, int nPort)
    {
        listener = new TcpListener(ip, nPort);
        listener.Start();
        Task.Factory.StartNew(Accept, TaskCreationOptions.LongRunning);
    }

    public void Stop()
    {
        listener.Stop();
    }

    private void Accept()
    {
        while (true)
        {
            Socket client = listener.AcceptSocket();
            Task.Factory.StartNew(() => Echo(client), TaskCreationOptions.LongRunning);
        }
    }

    private static void Echo(Socket client)
    {
        byte[] buf = new byte[4096];
        int nLen;
        while ((nLen = client.Receive(buf)) > 0)
        {
            client.Send(buf, nLen, SocketFlags.None);
        }
        client.Close();
    }

    public static void StartAddressService(int nPort)
    {
        HttpListener http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
        http.Start();
        Task.Factory.StartNew(() =>
        {
            while (true)
            {
                HttpListenerContext ctx = http.GetContext();
                byte[] body = Encoding.ASCII.GetBytes(ctx.Request.RemoteEndPoint.Address.ToString());
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }, TaskCreationOptions.LongRunning);
    }

    public static void Main(string[] args)
    {
        int nPort = args.Length > 0 ? int.Parse(args[0]) : 8888;
        int nAddressPort = args.Length > 1 ? int.Parse(args[1]) : 8889;
        new GameServer(IPAddress.Loopback, nPort);
        StartAddressService(nAddressPort);
        Console.WriteLine("echo game server on 127.0.0.1:" + nPort + ", address service on 127.0.0.1:" + nAddressPort);
        Thread.Sleep(Timeout.Infinite);
    }
}
