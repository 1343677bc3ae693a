// Stand-in for Unity.Collections.NativeParallelHashSet<T>: a hash set over managed storage; copies share the items.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeParallelHashSet<T> : IDisposable, IEnumerable<T> where T : unmanaged, IEquatable<T>
    {
        private HashSet<T> _items;

        public NativeParallelHashSet(int capacity, Allocator allocator)
        {
            _items = new HashSet<T>(capacity);
        }

        public int Count() => _items.Count;

        /// <summary>Adds <paramref name="item"/>; false when it was already in the set.</summary>
        public bool Add(T item) => _items.Add(item);

        public void Dispose() => _items.Clear();

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
