namespace LuaFramework
{
    /// <summary>
    /// The game's settings.
    /// </summary>
    public class AppConst
    {
        public static bool bPostInfoToServer = false; //发送的包写进日志
        /// <summary>
        /// The client dials this port, and the tests start their servers on it too.
        /// </summary>
        public static int nSeverPort = 8888; //游戏服务器端口
        public static string strMyIPUrl = "http://whatismyip.akamai.com/"; //查询本机公网IP的服务
    }
}
