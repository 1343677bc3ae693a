// Stand-in for UnityAtoms.AtomVariable (Unity Atoms): a value asset that raises Changed when its value changes.
using System.Collections.Generic;
using UnityEngine;

namespace UnityAtoms
{
    public class AtomVariable<T> : ScriptableObject
    {
        [SerializeField] private T _value;

        private AtomEvent<T> _changed;

        /// <summary>Raised with the new value each time Value is set to a different one.</summary>
        public AtomEvent<T> Changed => _changed ??= CreateInstance<AtomEvent<T>>();

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                _changed?.Raise(value);
            }
        }
    }
}
