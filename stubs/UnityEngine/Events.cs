// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners
// and persistent calls (the inspector's wiring: an object and a method name, kept through Instantiate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // args: the inspector's own argument of the call (an int, a string, an Object...), given instead of the event's
        [Serializable] internal class PersistentCall { public Object target; public string method; public object[] args; }

        // Runtime listeners are not serialized: Instantiate does not copy them, as in Unity.
        [NonSerialized] List<Delegate> m_Calls;
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal List<Delegate> calls => m_Calls ??= new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();

        internal void AddPersistent(Object target, string method, object[] args = null) => m_PersistentCalls.Add(new PersistentCall { target = target, method = method, args = args });

        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall p in m_PersistentCalls.ToArray())
            {
                if (!p.target) continue;
                object[] a = p.args ?? args;
                MethodInfo m = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == p.method && x.GetParameters().Length == a.Length)
                    ?? p.target.GetType().GetMethod(p.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m == null) { Debug.LogError("persistent call " + p.method + " not found on " + p.target); continue; }
                StandIn.Call(p.target, m, m.GetParameters().Length == 0 ? null : a);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { InvokePersistent(new object[0]); foreach (UnityAction call in calls.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine
{
    public static partial class StandIn
    {
        // The inspector's event wiring: calls the method of that name on the target (a component), also in copies.
        public static void Wire(Events.UnityEventBase e, Object target, string method) => e.AddPersistent(target, method);
        public static void Wire(Events.UnityEventBase e, Object target, string method, object argument) => e.AddPersistent(target, method, new[] { argument });
    }
}
