namespace LuaFramework
{
    /// <summary>
    /// What a socket callback hands to the main thread through NetworkManager's queue.
    /// </summary>
    public enum eReconennectMsgType
    {
        DoReconnect,
        ReconnectSuccess,
        ReconnectFail,
        ConnectServerFail,
        DoConnect,
        ConnectSuccess,
    }

    public enum GameState
    {
        Game_CheckDB,
        Game_Update,
        Game_LoadLua,
        Game_ConnectSever,
        Game_ReciveDataAndLoad,
        Game_StartGame,
        Game_LogFail,
        Game_ChangeSever,
    }

    public enum MsgType
    {
        Type_ReconnectFail,
        Type_ConnectFail,
    }

    public enum LogColor
    {
        White,
        Red,
    }
}
