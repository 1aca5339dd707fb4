// Stands in for the Unity engine: MonoBehaviour (message methods by reflection, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledNow, started, startQueued;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<EngineHost.PendingInvoke> invokes = new List<EngineHost.PendingInvoke>();
        public bool useGUILayout { get; set; } = true;

        static readonly Dictionary<(Type, string), MethodInfo> messageMethods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            lock (messageMethods)
            {
                if (messageMethods.TryGetValue((type, name), out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                messageMethods[(type, name)] = found;
                return found;
            }
        }

        // Calls a message method (private too); an exception is logged, as the engine does, and the frame goes on.
        internal bool CallMessage(string name, object argument = null)
        {
            MethodInfo m = FindMessage(GetType(), name);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { argument });
                if (result is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
            return true;
        }

        internal void AwakeAndEnable()
        {
            if (!awoken)
            {
                awoken = true;
                CallMessage("Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabled) RunEnable();
        }

        internal void RunEnable()
        {
            if (enabledNow || destroyed) return;
            enabledNow = true;
            CallMessage("OnEnable");
            if (!started && !startQueued) { startQueued = true; EngineHost.pendingStarts.Add(this); }
        }

        internal void RunDisable()
        {
            if (!enabledNow) return;
            enabledNow = false;
            CallMessage("OnDisable");
        }

        internal void RunDestroy()
        {
            if (awoken) CallMessage("OnDestroy");
            invokes.Clear();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            EngineHost.coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = FindMessage(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            Coroutine co = StartCoroutine(routine);
            if (co != null) co.methodName = methodName;
            return co;
        }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.ToArray()) if (co.routine == routine) co.Stop();
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in coroutines.ToArray()) if (co.methodName == methodName) co.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray()) co.Stop();
        }

        public void Invoke(string methodName, float time) => AddInvoke(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => AddInvoke(methodName, time, repeatRate);
        void AddInvoke(string methodName, float time, float repeatRate)
        {
            var inv = new EngineHost.PendingInvoke { owner = this, methodName = methodName, due = Time.time + Math.Max(0f, time), repeatRate = repeatRate };
            invokes.Add(inv);
            EngineHost.invokes.Add(inv);
        }
        public void CancelInvoke() { foreach (var inv in invokes) inv.cancelled = true; invokes.Clear(); }
        public void CancelInvoke(string methodName)
        {
            foreach (var inv in invokes.Where(i => i.methodName == methodName).ToArray()) { inv.cancelled = true; invokes.Remove(inv); }
        }
        public bool IsInvoking() => invokes.Count > 0;
        public bool IsInvoking(string methodName) => invokes.Any(i => i.methodName == methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
