// Stand-in for UnityEngine.Events.UnityEvent and UnityEvent<T0>: events whose runtime listeners are really called.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        // Runtime listeners are not serialized: a clone starts without them, as under the engine.
        [NonSerialized]
        private List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void RemoveListener(UnityAction call) => Listeners.RemoveAll(l => l == call);

        public void RemoveAllListeners() => Listeners.Clear();

        /// <summary>The listeners set in the inspector: none, there is no inspector here.</summary>
        public int GetPersistentEventCount() => 0;

        public void Invoke()
        {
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
}
