// Stand-in for Unity.Collections.NativeParallelHashMap<TKey, TValue>: a hash map over managed storage; copies share the entries.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeParallelHashMap<TKey, TValue> : IDisposable, IEnumerable<KeyValue<TKey, TValue>>
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        private Dictionary<TKey, TValue> _items;

        public NativeParallelHashMap(int capacity, Allocator allocator)
        {
            _items = new Dictionary<TKey, TValue>(capacity);
        }

        /// <summary>The value under <paramref name="key"/>; reading a missing key throws, as under the package.</summary>
        public TValue this[TKey key]
        {
            get => _items.TryGetValue(key, out var value) ? value : throw new ArgumentException($"Key: {key} is not present in the NativeParallelHashMap.");
            set => _items[key] = value;
        }

        public bool ContainsKey(TKey key) => _items.ContainsKey(key);

        /// <summary>Adds the entry; a key already present throws, as under the package.</summary>
        public void Add(TKey key, TValue value) => _items.Add(key, value);

        public void Dispose() => _items.Clear();

        public IEnumerator<KeyValue<TKey, TValue>> GetEnumerator()
        {
            foreach (var pair in _items)
            {
                yield return new KeyValue<TKey, TValue>(pair.Key, pair.Value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
