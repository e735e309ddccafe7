/*
 * Runs the scene against a live echo server or a bare listener to check the first connect, login
 * and heartbeat traffic, how GetMsg joins received bytes, and that MemPool hands out only
 * full-size blocks.
 */
using System.Net;
using System.Net.Sockets;
using LuaFramework;
using Xunit;

public class ConnectTests : SceneTest
{
    [Fact]
    public void ConnectsLogsInAndLuaReceivesTheEchoedPackets()
    {
        new GameServer(IPAddress.Loopback, AppConst.nSeverPort);
        Connect("127.0.0.1");

        Assert.True(RunUntilLogged("recv: login"));
        Assert.Equal("127.0.0.1:" + AppConst.nSeverPort, game.IpText.text);
        Assert.False(game.IpText.transform.parent.gameObject.activeSelf);
        // Heartbeats answered in time keep the link without a reconnect check.
        Assert.True(RunUntilLogged("recv: heart", 4, 35));
        Assert.Equal(0, Count("Check Is No Connect"));
    }

    [Fact]
    public void GetMsgJoinsDataThatArrivedInPieces()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, AppConst.nSeverPort);
        listener.Start();
        // With gs_recv set to nil in Lua, the test reads the received bytes itself through GetMsg.
        Util.lua["gs_recv"] = null;
        Connect("127.0.0.1");
        Socket server = listener.AcceptSocket();

        server.Send(new byte[] { 1, 2, 3 });
        RunUntil(() => false, 3);
        // Three bytes are fewer than the four asked for, so GetMsg gives null and keeps them; the
        // next five make eight, read as two four-byte messages, leaving none for GetMsg(1).
        Assert.Null(net.GetMsg(4));
        server.Send(new byte[] { 4, 5, 6, 7, 8 });
        RunUntil(() => false, 3);

        Assert.Equal(new byte[] { 1, 2, 3, 4 }, net.GetMsg(4));
        Assert.Equal(new byte[] { 5, 6, 7, 8 }, net.GetMsg(4));
        Assert.Null(net.GetMsg(1));
        listener.Stop();
    }

    [Fact]
    public void PoolNeverHandsOutAWrappedArray()
    {
        MemPool pool = new MemPool(0, 4096);
        // The three-byte block is not kept on recycle, so the empty pool makes a fresh 4096-byte
        // one.
        pool.recycleMemBlock(new MemBlock(pool, new byte[3], 3));

        Assert.Equal(4096, pool.getMemBlock().m_data.Length);
    }
}
