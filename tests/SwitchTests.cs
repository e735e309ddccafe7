/*
 * Checks server switching through SetNewSelIP: in game it resets and reconnects at once, otherwise
 * the address is kept for the next connect unless maintenance is on.
 */
using System.Net;
using LuaFramework;
using Xunit;

public class SwitchTests : SceneTest
{
    [Fact]
    public void SwitchInGameResetsAndReceivesFromTheNewServer()
    {
        new GameServer(IPAddress.Loopback, AppConst.nSeverPort);
        // A second echo server on another loopback address and the same port is the switch target.
        GameServer second = new GameServer(IPAddress.Parse("127.0.0.2"), AppConst.nSeverPort);
        Connect("127.0.0.1");
        RunUntilLogged("recv: login");
        game.SetCurGameState(GameState.Game_StartGame);

        // In Game_StartGame the switch resets the game at once and moves to Game_ChangeSever with
        // the new address.
        net.SetNewSelIP("127.0.0.2");

        Assert.Equal(1, Count("ReSetGame"));
        Assert.Equal(GameState.Game_ChangeSever, game.CurState);
        Assert.Equal("127.0.0.2", net.GetCurServerIP());
        Assert.True(RunUntilLogged("recv: heart", 3, 25));
        Assert.Equal(0, Count("Check Is No Connect"));
        // After the reset a round is again five attempts.
        second.Stop();
        net.TestReconnect();
        Assert.True(RunUntil(() => game.MsgBox.activeSelf, 5));
        // Five attempts show the reset cleared the count kept from before the switch.
        Assert.Equal(5, Count("  time"));
    }

    [Fact]
    public void RecordedSwitchIsUsedByTheNextConnectButNotInMaintenance()
    {
        new GameServer(IPAddress.Parse("127.0.0.192"), AppConst.nSeverPort);
        game.SetCurGameState(GameState.Game_Update);
        net.SetNewSelIP("127.0.0.192");
        // Outside the game the switch is only recorded, so no current server is set yet.
        Assert.Equal(string.Empty, net.GetCurServerIP());

        game.SetIsMaintain(true);
        Connect("127.0.0.1");
        // In maintenance the connect leaves the recorded switch unused.
        Assert.Equal(string.Empty, net.GetCurServerIP());

        game.SetIsMaintain(false);
        Connect("127.0.0.1");
        Assert.True(RunUntilLogged("recv: login"));
        // The recorded address wins over the one passed to Connect, and the IP panel is shown.
        Assert.Equal("127.0.0.192:" + AppConst.nSeverPort, game.IpText.text);
        Assert.True(game.IpText.transform.parent.gameObject.activeSelf);
    }
}
