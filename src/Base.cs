using UnityEngine;
using Assets.LuaFramework.Scripts.Game.Manager;

namespace LuaFramework
{
    /// <summary>
    /// The base of the game's managers: each finds the GameMager on its own GameObject.
    /// </summary>
    public class Base : MonoBehaviour
    {
        protected GameMager gamemager { get { return GetComponent<GameMager>(); } }

        public virtual void Reset()
        {
        }
    }
}
