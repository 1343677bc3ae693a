// Stand-in for UnityEngine.Events.UnityEvent and UnityEvent<T0>: events whose saved (persistent) calls and runtime listeners are really called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        // Runtime listeners are not serialized: a clone starts without them, as under the engine.
        [NonSerialized]
        private List<UnityAction> _listeners = new List<UnityAction>();

        // The calls saved with the scene or prefab: serialized, so a clone calls the copies of their targets.
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void RemoveListener(UnityAction call) => Listeners.RemoveAll(l => l == call);

        /// <summary>Removes the runtime listeners; the saved calls stay, as under the engine.</summary>
        public void RemoveAllListeners() => Listeners.Clear();

        /// <summary>Stand-in only: saves a call to a public method of an engine object, as the inspector (the editor's UnityEventTools.AddPersistentListener) does.</summary>
        public void AddPersistentListener(UnityAction call) => m_PersistentCalls.Add(new PersistentCall((Object)call.Target, call.Method.Name, null, false));

        /// <summary>Stand-in only: saves a call with an object argument, as the editor's UnityEventTools.AddObjectPersistentListener does.</summary>
        public void AddObjectPersistentListener<T>(UnityAction<T> call, T argument) where T : Object
            => m_PersistentCalls.Add(new PersistentCall((Object)call.Target, call.Method.Name, argument, true));

        /// <summary>The calls saved in the inspector.</summary>
        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        /// <summary>The saved calls first, then the runtime listeners, as under the engine.</summary>
        public void Invoke()
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                call.Invoke();
            }
            foreach (var listener in Listeners.ToArray())
            {
                listener();
            }
        }

        private List<UnityAction> Listeners => _listeners ??= new List<UnityAction>();
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized]
        private List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => Listeners.RemoveAll(l => l == call);

        public void RemoveAllListeners() => Listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var listener in Listeners.ToArray())
            {
                listener(arg0);
            }
        }

        private List<UnityAction<T0>> Listeners => _listeners ??= new List<UnityAction<T0>>();
    }

    /// <summary>A saved call: the target object, its public method's name and, for a one-argument method, the object passed.</summary>
    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] private Object m_Target;
        [SerializeField] private string m_MethodName;
        [SerializeField] private Object m_ObjectArgument;
        [SerializeField] private bool m_HasArgument;

        private PersistentCall()
        {
        }

        internal PersistentCall(Object target, string methodName, Object argument, bool hasArgument)
        {
            m_Target = target;
            m_MethodName = methodName;
            m_ObjectArgument = argument;
            m_HasArgument = hasArgument;
        }

        /// <summary>A call whose target was destroyed does nothing.</summary>
        internal void Invoke()
        {
            if (!m_Target)
            {
                return;
            }
            var method = m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .First(m => m.Name == m_MethodName && m.GetParameters().Length == (m_HasArgument ? 1 : 0));
            try
            {
                method.Invoke(m_Target, m_HasArgument ? new object[] { m_ObjectArgument ? m_ObjectArgument : null } : null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
