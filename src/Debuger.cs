/*
 * Passes a message straight to the engine's Debug.Log, adding nothing.
 */
using UnityEngine;

namespace LuaFramework
{
    public static class Debuger
    {
        public static void Log(string str)
        {
            Debug.Log(str);
        }
    }
}
