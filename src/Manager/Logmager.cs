/*
 * Keeps each logged event as a type, event and step triple, in one static list shared by all
 * callers in the order added.
 */
using System.Collections.Generic;

namespace Assets.LuaFramework.Scripts.Game.Manager
{
    /// <summary>
    /// Collects the game's log events (打点).
    /// </summary>
    public class Logmager
    {
        public static List<string[]> DataList = new List<string[]>();

        public static void AddDataToList(string strType, string strEvent, string strStep)
        {
            DataList.Add(new string[] { strType, strEvent, strStep });
        }
    }
}
