// Stand-in for UnityAtoms.BaseAtoms.VoidEvent (Unity Atoms): an event asset without a value; its listeners are called when raised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityAtoms.BaseAtoms
{
    public class VoidEvent : ScriptableObject
    {
        private readonly List<Action> _listeners = new List<Action>();

        public void Register(Action action) => _listeners.Add(action);

        public void Unregister(Action action) => _listeners.Remove(action);

        public void Raise()
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }
}
