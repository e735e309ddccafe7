/*
 * Drives the reconnect paths with a listener that never answers or with no listener at all, and
 * checks from the log how many attempts each round makes and when the wait object and message box
 * show.
 */
using System.Net;
using System.Net.Sockets;
using LuaFramework;
using Xunit;

public class ReconnectTests : SceneTest
{
    /// <summary>
    /// Reconnect attempts are counted as matches of this text in the log.
    /// </summary>
    private const string strAttempt = "  time";

    [Fact]
    public void UnansweredHeartbeatStartsARoundThatLogsInAgain()
    {
        // Accepts connections but never answers.
        TcpListener silent = new TcpListener(IPAddress.Loopback, AppConst.nSeverPort);
        silent.Start();
        Connect("127.0.0.1");

        // An unanswered heartbeat starts one check, and the following attempt logs in again at
        // once.
        Assert.True(RunUntilLogged("Check Connect False Reconnect", 1, 25));
        Assert.True(RunUntilLogged("LoginToServer", 2, 5));
        Assert.Equal(1, Count(strAttempt));
        Assert.False(game.WaitObj.gameObject.activeSelf);
        Assert.False(game.MsgBox.activeSelf);
        silent.Stop();
    }

    [Fact]
    public void FailedRoundsPromptAndTheThirdGivesTheFatalBox()
    {
        TcpListener silent = new TcpListener(IPAddress.Loopback, AppConst.nSeverPort);
        silent.Start();
        Connect("127.0.0.1");
        RunUntilLogged("LoginToServer");
        silent.Stop();

        for (int nRound = 1; nRound <= 2; nRound++)
        {
            Assert.True(RunUntil(() => game.MsgBox.activeSelf, 30));
            // Each failed round adds five attempts before the box opens: 5 after the first round,
            // 10 after the second.
            Assert.Equal(5 * nRound, Count(strAttempt));
            game.OnMsgConfirm();
        }
        // The round started by the second confirm brings the total to 15 and ends in the fatal box
        // instead of the prompt.
        Assert.True(RunUntilLogged("message box: net_work_error 10053", 1, 5));
        Assert.Equal(15, Count(strAttempt));
        Assert.False(game.MsgBox.activeSelf);
    }

    [Fact]
    public void FailedFirstConnectPromptsAndItsConfirmReconnects()
    {
        Connect("127.0.0.1");

        Assert.True(RunUntil(() => game.MsgBox.activeSelf, 5));
        Assert.Equal(1, Count("SDK: help FAQ page shown"));
        new GameServer(IPAddress.Loopback, AppConst.nSeverPort);
        game.OnMsgConfirm();
        Assert.True(RunUntilLogged("recv: login", 1, 3));
    }
}
