// Stand-in for the game's bridge to the platform's native SDK: the help page is only logged.
using UnityEngine;

namespace Assets.LuaFramework.Scripts.Game.Manager
{
    public static class SDKMager
    {
        public static void AutoShowFAQs()
        {
            Debug.Log("SDK: help FAQ page shown");
        }
    }
}
