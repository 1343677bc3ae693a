// Stand-in for Unity.Collections.NativeParallelMultiHashMap<TKey, TValue>: a map holding several values per key, over managed storage.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        private Dictionary<TKey, List<TValue>> _items;

        public NativeParallelMultiHashMap(int capacity, Allocator allocator)
        {
            _items = new Dictionary<TKey, List<TValue>>(capacity);
        }

        /// <summary>Adds one more value under <paramref name="key"/>.</summary>
        public void Add(TKey key, TValue item)
        {
            if (!_items.TryGetValue(key, out var values))
            {
                values = new List<TValue>();
                _items.Add(key, values);
            }
            values.Add(item);
        }

        /// <summary>The first value under <paramref name="key"/>, and an iterator for the others; false when the key has none.</summary>
        public bool TryGetFirstValue(TKey key, out TValue item, out NativeParallelMultiHashMapIterator<TKey> it)
        {
            it = new NativeParallelMultiHashMapIterator<TKey>(key, 0);
            return TryGetNextValue(out item, ref it);
        }

        /// <summary>The next value under the iterator's key; false when there is none left.</summary>
        public bool TryGetNextValue(out TValue item, ref NativeParallelMultiHashMapIterator<TKey> it)
        {
            if (_items.TryGetValue(it.Key, out var values) && it.Next < values.Count)
            {
                item = values[it.Next];
                it = new NativeParallelMultiHashMapIterator<TKey>(it.Key, it.Next + 1);
                return true;
            }
            item = default;
            return false;
        }

        public void Dispose() => _items.Clear();
    }

    /// <summary>Where a walk through the values of one key of a NativeParallelMultiHashMap has got to.</summary>
    public struct NativeParallelMultiHashMapIterator<TKey> where TKey : struct
    {
        internal NativeParallelMultiHashMapIterator(TKey key, int next)
        {
            Key = key;
            Next = next;
        }

        internal TKey Key { get; }

        internal int Next { get; }
    }
}
