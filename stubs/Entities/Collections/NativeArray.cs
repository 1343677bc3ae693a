// Stand-in for Unity.Collections.NativeArray<T>: a fixed-length array over managed storage; copies share the elements.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// Keeps elements in a managed array, ignoring the allocator; Dispose empties only this copy,
    /// unlike Unity, where later use throws.
    /// </summary>
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        private T[] _items;

        public NativeArray(int length, Allocator allocator)
        {
            _items = new T[length];
        }

        internal NativeArray(T[] items)
        {
            _items = items;
        }

        public int Length => _items.Length;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Dispose()
        {
            _items = Array.Empty<T>();
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
