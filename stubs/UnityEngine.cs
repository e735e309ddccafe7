// Stand-in for the Unity engine, which is not rebuilt here: only the members the project calls, plus
// the host's frame loop (Engine.RunFrame). Everything runs on the thread that calls RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        // Removes the object's behaviours from the loop, with their pending Invokes, and sends OnDestroy.
        public static void Destroy(GameObject obj)
        {
            foreach (MonoBehaviour mb in obj.components.OfType<MonoBehaviour>())
            {
                Engine.behaviours.Remove(mb);
                Engine.invokes.RemoveAll(inv => inv.mb == mb);
                Engine.Send(mb, "OnDestroy");
            }
        }
    }

    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour mb;
            public string strMethod;
            public double fDue;
            public float fRepeat;
        }

        internal static double fNow = 0;
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static List<IEnumerator> coroutines = new List<IEnumerator>();

        // One frame of fSeconds: the clock advances, each live behaviour gets Update, the Invokes that
        // are due fire and the coroutines step.
        public static void RunFrame(float fSeconds)
        {
            fNow += fSeconds;
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                Send(mb, "Update");
            }
            foreach (Invocation inv in invokes.ToArray())
            {
                if (!invokes.Contains(inv) || inv.fDue > fNow)
                {
                    continue;
                }
                if (inv.fRepeat < 0)
                {
                    invokes.Remove(inv);
                }
                else
                {
                    inv.fDue += inv.fRepeat;
                }
                Send(inv.mb, inv.strMethod);
            }
            foreach (IEnumerator co in coroutines.ToArray())
            {
                WWW www = co.Current as WWW;
                if ((www == null || www.isDone) && !co.MoveNext())
                {
                    coroutines.Remove(co);
                }
            }
        }

        // Calls a message by name, private ones included; an exception is logged and the frame goes on.
        internal static void Send(MonoBehaviour mb, string strMethod)
        {
            MethodInfo method = mb.GetType().GetMethod(strMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                if (method != null)
                {
                    method.Invoke(mb, null);
                }
            }
            catch (TargetInvocationException ex)
            {
                Debug.Log(ex.InnerException);
            }
        }
    }

    public static class Time
    {
        public static float time { get { return (float)Engine.fNow; } }
        public static float realtimeSinceStartup { get { return (float)Engine.fNow; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        private bool bActive = true;
        public Transform transform;

        public GameObject()
        {
            transform = AddComponent<Transform>();
        }

        public bool activeSelf { get { return bActive; } }

        public void SetActive(bool bValue)
        {
            bActive = bValue;
        }

        // Adds the component; a behaviour joins the frame loop and gets Awake at once.
        public T AddComponent<T>() where T : Component, new()
        {
            T comp = new T();
            comp.gameObject = this;
            components.Add(comp);
            MonoBehaviour mb = comp as MonoBehaviour;
            if (mb != null)
            {
                Engine.behaviours.Add(mb);
                Engine.Send(mb, "Awake");
            }
            return comp;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.components.OfType<T>().ToArray();
        }
    }

    public class Transform : Component
    {
        public Transform parent;
    }

    public class MonoBehaviour : Component
    {
        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, -1);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Invocation { mb = this, strMethod = methodName, fDue = Engine.fNow + time, fRepeat = repeatRate });
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(inv => inv.mb == this && inv.strMethod == methodName);
        }

        // Runs the routine up to its first yield now; the frame loop steps it after that, waiting
        // while it yields a WWW that is not done.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Engine.coroutines.Add(routine);
            }
        }
    }

    // A real HTTP GET of the url, started at once.
    public class WWW
    {
        private static HttpClient client = new HttpClient();
        private Task<string> task;

        public WWW(string url)
        {
            task = client.GetStringAsync(url);
        }

        public bool isDone { get { return task.IsCompleted; } }
        public string text { get { return task.IsCompletedSuccessfully ? task.Result : string.Empty; } }
        public string error { get { return task.IsFaulted ? task.Exception.InnerException.Message : null; } }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
