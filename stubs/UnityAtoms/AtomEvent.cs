// Stand-in for UnityAtoms.AtomEvent (Unity Atoms): an event asset whose registered listeners are called when it is raised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityAtoms
{
    public class AtomEvent<T> : ScriptableObject
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void Register(Action<T> action) => _listeners.Add(action);

        public void Unregister(Action<T> action) => _listeners.Remove(action);

        public void Raise(T item)
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener(item);
            }
        }
    }
}
