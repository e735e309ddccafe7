using NLua;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// Holds the game's Lua state and the calls into it, and writes the log.
    /// </summary>
    public static class Util
    {
        public static Lua lua = new Lua();

        static Util()
        {
            lua.RegisterFunction("print", typeof(Debug).GetMethod("Log"));
        }

        // Names are looked up through the indexer, because GetFunction wraps even a missing name.
        private static object[] Call(object function, object[] args)
        {
            LuaFunction func = function as LuaFunction;
            return func == null ? null : func.Call(args);
        }

        public static object[] CallGlobalMethod(string func, params object[] args)
        {
            return Call(lua[func], args);
        }

        public static object[] CallMethod(string module, string func, params object[] args)
        {
            LuaTable table = lua[module] as LuaTable;
            return table == null ? null : Call(table[func], args);
        }

        public static void Log(string str, bool bShowTime = true, bool bError = false, LogColor color = LogColor.White)
        {
            if (color != LogColor.White)
            {
                str = "<color=" + color.ToString().ToLower() + ">" + str + "</color>";
            }
            Debug.Log((bShowTime ? "[" + Time.time.ToString("F2") + "] " : "") + (bError ? "Error: " : "") + str);
        }
    }
}
