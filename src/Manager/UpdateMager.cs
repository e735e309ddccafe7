/*
 * Logs loading progress as current over maximum, such as Loading 3/10.
 */
using UnityEngine;

namespace Assets.LuaFramework.Scripts.Game.Manager
{
    public class UpdateMager
    {
        public static void RefreshProcess(int nCur, int nMax)
        {
            Debug.Log("Loading " + nCur + "/" + nMax);
        }
    }
}
