// Stand-in for the Unity engine (UnityEngine): the frame loop and MonoBehaviour messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: what the engine's player loop does. RunFrame advances Time, calls Start and
    /// Update on every active, enabled MonoBehaviour, then carries out the frame's Destroy calls.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Object> Pending = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        public static void RunFrame(float deltaTime)
        {
            // deltaTime is stored exactly as passed and Time.time grows by it, with Time.timeScale
            // never applied, unlike Unity, where both are scaled by timeScale.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            List<MonoBehaviour> live = Live();
            foreach (MonoBehaviour mb in live)
            {
                if (!mb._started && Runs(mb)) { mb._started = true; Send(mb, "Start"); }
            }
            foreach (MonoBehaviour mb in live) if (Runs(mb) && mb._started) Send(mb, "Update");
            foreach (MonoBehaviour mb in live) if (Runs(mb) && mb._started) Send(mb, "LateUpdate");
            EndOfFrame();
        }

        /// <summary>Carries out the queued Destroy calls (also runs at the end of each frame).</summary>
        public static void EndOfFrame()
        {
            while (Pending.Count > 0)
            {
                Object[] batch = Pending.ToArray();
                Pending.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        /// <summary>Forgets every scene object (assets stay loaded) and zeroes the clock, for a fresh world.</summary>
        public static void Reset()
        {
            Object.All.RemoveAll(o => (o is GameObject || o is Component) && (o._destroyed = true));
            Pending.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
        }

        private static bool Runs(MonoBehaviour mb) => !mb._destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        private static List<MonoBehaviour> Live()
        {
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (Object o in Object.All) if (o is MonoBehaviour mb && Runs(mb)) live.Add(mb);
            return live;
        }

        internal static void DestroyNow(Object o)
        {
            if (o._destroyed) return;
            if (o is GameObject g)
            {
                foreach (Transform child in g.transform._children.ToArray()) DestroyNow(child.gameObject);
                bool active = g.activeInHierarchy;
                foreach (Component c in g._components.ToArray()) if (active && c is MonoBehaviour mb && mb.enabled && mb._awoken) Send(mb, "OnDisable");
                foreach (Component c in g._components.ToArray()) if (c is MonoBehaviour mb && mb._awoken) Send(mb, "OnDestroy");
                foreach (Component c in g._components) Forget(c);
                g.transform._parent?._children.Remove(g.transform);
            }
            else if (o is Component c)
            {
                // Destroying a Transform does nothing in this stub, unlike Unity, which refuses it
                // with a logged error.
                if (c is Transform) return;
                if (c is MonoBehaviour mb && mb._awoken)
                {
                    if (mb.enabled && c.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                    Send(mb, "OnDestroy");
                }
                c.gameObject._components.Remove(c);
            }
            Forget(o);
        }

        private static void Forget(Object o)
        {
            o._destroyed = true;
            Object.All.Remove(o);
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb._awoken) return;
            mb._awoken = true;
            Send(mb, "Awake");
            if (mb.enabled && !mb._destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void Activated(GameObject g)
        {
            foreach (Component c in g._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    if (!mb._awoken) Wake(mb);
                    else if (mb.enabled) Send(mb, "OnEnable");
                }
            }
            foreach (Transform child in g.transform._children.ToArray()) if (child.gameObject.activeSelf) Activated(child.gameObject);
        }

        internal static void Deactivated(GameObject g)
        {
            foreach (Component c in g._components.ToArray()) if (c is MonoBehaviour mb && mb._awoken && mb.enabled) Send(mb, "OnDisable");
            foreach (Transform child in g.transform._children.ToArray()) if (child.gameObject.activeSelf) Deactivated(child.gameObject);
        }

        /// <summary>Calls a message method of any visibility; an exception is logged, as the engine does.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                Messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
