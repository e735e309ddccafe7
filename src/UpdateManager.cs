using System.Net.NetworkInformation;

namespace LuaFramework
{
    public class UpdateManager
    {
        // The round trip of one ping to the address in ms, or -1 when it gets no answer.
        public static long TestNetConnectity(string strIP)
        {
            PingReply reply = new Ping().Send(strIP, 1000);
            return reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
        }
    }
}
