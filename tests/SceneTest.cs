using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.LuaFramework.Scripts.Game.Manager;
using LuaFramework;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Lays out the example's scene for each test, points AskMyIP at the address stand-in, keeps the log
/// and runs game time through the frame loop.
/// </summary>
public class SceneTest : IDisposable
{
    private static int nAddressPort = FreePort();
    protected StringWriter log = new StringWriter();
    protected GameMager game;
    protected NetworkManager net;

    // The test runner holds some pool threads, and socket callbacks must not wait for new ones.
    static SceneTest()
    {
        ThreadPool.SetMinThreads(16, 16);
        GameServer.StartAddressService(nAddressPort);
    }

    public SceneTest()
    {
        Console.SetOut(log);
        AppConst.strMyIPUrl = "http://127.0.0.1:" + nAddressPort + "/";
        AppConst.nSeverPort = FreePort();
        game = Example.BuildScene();
        net = game.GetComponent<NetworkManager>();
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(game.gameObject);
    }

    protected static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return nPort;
    }

    protected void Connect(string strIP)
    {
        game.SetServerIp(strIP);
        game.SetCurGameState(GameState.Game_ConnectSever);
    }

    // Frames of 0.1 s of game time, each with a moment of real time for the sockets.
    protected bool RunUntil(Func<bool> done, float fMaxSeconds)
    {
        for (float fTime = 0; fTime < fMaxSeconds && !done(); fTime += 0.1f)
        {
            Engine.RunFrame(0.1f);
            Thread.Sleep(2);
        }
        return done();
    }

    protected bool RunUntilLogged(string str, int nTimes = 1, float fMaxSeconds = 30)
    {
        return RunUntil(() => Count(str) >= nTimes, fMaxSeconds);
    }

    // Socket threads may write too; Console.Out is the synchronized writer around the log.
    protected int Count(string str)
    {
        lock (Console.Out)
        {
            return Regex.Matches(log.ToString(), Regex.Escape(str)).Count;
        }
    }
}
