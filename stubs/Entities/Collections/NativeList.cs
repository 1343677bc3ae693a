// Stand-in for Unity.Collections.NativeList<T>: a growable list over managed storage; copies share the elements.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// Keeps elements in a managed list, ignoring the allocator; Dispose just clears it, unlike
    /// Unity, where later use throws.
    /// </summary>
    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        private List<T> _items;

        public NativeList(Allocator allocator)
        {
            _items = new List<T>();
        }

        public int Length => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Add(T value) => _items.Add(value);

        public void Dispose() => _items.Clear();

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
