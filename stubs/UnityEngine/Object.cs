// Stand-in for the Unity engine, not the engine: Object, GameObject and MonoBehaviour with only the
// members that the project's code calls, and RunFrame, which does the engine's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // The stand-in has one scene that is never left, so nothing is destroyed on a load.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public GameObject()
        {
        }

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.name = name;
            component.gameObject = this;
            MonoBehaviour.s_Behaviours.Add(component);
            component.SendMessage("Awake");
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

        public GameObject gameObject { get; internal set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine, this);
            s_Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        /// <summary>
        /// Runs one frame: the Update message of every behaviour, then the coroutines that may go on.
        /// </summary>
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
                behaviour.SendMessage("Update");
            foreach (Coroutine coroutine in s_Coroutines.ToArray())
            {
                if (coroutine.CanGoOn())
                    coroutine.Step();
            }
            s_Coroutines.RemoveAll(x => x.m_Finished);
        }

        // The engine calls these messages by name, private ones too.
        internal void SendMessage(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null)
                ((Action)Delegate.CreateDelegate(typeof(Action), this, method))();
        }
    }
}
