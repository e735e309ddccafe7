/*
 * Checks what NetworkManager reports and formats: the ping event sent to TalkingDataGA, hex
 * logging of sent packets, host-name lookup and hex formatting of bytes.
 */
using System.Net;
using LuaFramework;
using Xunit;

public class ReportTests : SceneTest
{
    [Fact]
    public void PingReportCarriesTheAddressFromTheServiceAndTheServer()
    {
        new GameServer(IPAddress.Loopback, AppConst.nSeverPort);
        Connect("127.0.0.1");

        // Allows up to 125 s of game time for the ping report to appear.
        Assert.True(RunUntilLogged("TalkingDataGA PingReport", 1, 125));
        Assert.Matches(@"TalkingDataGA PingReport: C->S:Ping = 127\.0\.0\.1->127\.0\.0\.1:\d+", log.ToString());
    }

    [Fact]
    public void SentPacketsAreLoggedAsHexWhenPostingInfo()
    {
        new GameServer(IPAddress.Loopback, AppConst.nSeverPort);
        AppConst.bPostInfoToServer = true;
        Connect("127.0.0.1");

        // Sent packets are logged as uppercase hex only while bPostInfoToServer is set; the flag
        // is static, so it is cleared again for later tests.
        Assert.True(RunUntilLogged("Send:00056C6F67696E", 1, 5));
        AppConst.bPostInfoToServer = false;
    }

    [Fact]
    public void ParseUrlToIpGivesTheFirstAddressOrNull()
    {
        Assert.True(IPAddress.IsLoopback(IPAddress.Parse(net.ParseUrlToIp("localhost"))));
        Assert.Null(net.ParseUrlToIp("no-such-host.invalid"));
    }

    [Fact]
    public void ByteToHexStrFormatsAtMostNBytes()
    {
        // Only the first two of the three bytes are formatted, two uppercase digits each.
        Assert.Equal("0AFF", net.byteToHexStr(new byte[] { 0x0a, 0xff, 0x10 }, 2));
    }
}
