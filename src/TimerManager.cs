/*
 * Runs one-shot callbacks after a delay: Add stores a due time on the last TimerManager to get
 * Awake, and that component's Update fires each timer whose time has come.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// One-shot timers, run on the main thread by the TimerManager of the current scene.
    /// </summary>
    public class TimerManager : MonoBehaviour
    {
        private class TimerData
        {
            public float fTime;
            public Action<object> callback;
            public object param;
        }

        private static TimerManager instance;
        private List<TimerData> timers = new List<TimerData>();

        void Awake()
        {
            instance = this;
        }

        public static void Add(float fTime, Action<object> callback, object param)
        {
            // A TimerManager must have had Awake first; the delay counts from Time.time, so 2 s
            // added at 10.0 fires on the first frame at or after 12.0.
            instance.timers.Add(new TimerData { fTime = Time.time + fTime, callback = callback, param = param });
        }

        void Update()
        {
            // A copy is walked, so a callback may add timers, which wait for a later frame;
            // removing each timer before its callback runs means it fires once.
            foreach (TimerData timer in timers.ToArray())
            {
                if (Time.time >= timer.fTime)
                {
                    timers.Remove(timer);
                    timer.callback(timer.param);
                }
            }
        }
    }
}
