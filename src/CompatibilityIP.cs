using System.Net;
using System.Net.Sockets;

namespace LuaFramework
{
    public static class CompatibilityIP
    {
        // The first address of the host, which may be an address already, and its family.
        public static void GetIpType(string strHost, string strPort, out string strIP, out AddressFamily ipType)
        {
            IPAddress address = Dns.GetHostAddresses(strHost)[0];
            strIP = address.ToString();
            ipType = address.AddressFamily;
        }
    }
}
