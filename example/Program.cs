using System;
using System.Threading;
using System.Threading.Tasks;
using Assets.LuaFramework.Scripts.Game.Manager;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part, which Unity and the game's scene would do: lays out the scene, loads the game's
/// Lua, connects and runs frames in real time. Enter stands for the message box's button.
/// Start: dotnet run --project example -- serverIp port addressServiceUrl
/// </summary>
public static class Example
{
    public static GameMager BuildScene()
    {
        GameObject manager = new GameObject();
        GameMager game = manager.AddComponent<GameMager>();
        manager.AddComponent<TimerManager>();
        NetworkManager net = manager.AddComponent<NetworkManager>();
        GameObject ipPanel = new GameObject();
        ipPanel.SetActive(false);
        game.IpText = new GameObject().AddComponent<Text>();
        game.IpText.transform.parent = ipPanel.transform;
        game.WaitObj = new GameObject().AddComponent<WaitObject>();
        game.WaitObj.gameObject.SetActive(false);
        game.MsgBox = new GameObject();
        game.MsgBox.SetActive(false);
        Util.lua["networkMgr"] = net;
        Util.lua.DoFile(AppContext.BaseDirectory + "game.lua");
        return game;
    }

    public static void Main(string[] args)
    {
        AppConst.nSeverPort = int.Parse(args[1]);
        AppConst.strMyIPUrl = args[2];
        GameMager game = BuildScene();
        game.SetServerIp(args[0]);
        game.SetCurGameState(GameState.Game_ConnectSever);
        Debug.Log("IP text: " + game.IpText.text);
        Task<string> enter = Task.Run(Console.ReadLine);
        while (true)
        {
            if (enter.IsCompleted && enter.Result != null)
            {
                if (game.MsgBox.activeSelf)
                {
                    game.OnMsgConfirm();
                }
                enter = Task.Run(Console.ReadLine);
            }
            Engine.RunFrame(0.05f);
            Thread.Sleep(50);
        }
    }
}
