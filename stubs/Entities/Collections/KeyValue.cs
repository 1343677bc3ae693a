// Stand-in for Unity.Collections.KeyValue<TKey, TValue>: one entry of a native hash map as its enumerator yields it.
namespace Unity.Collections
{
    public struct KeyValue<TKey, TValue>
    {
        internal KeyValue(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; }

        public TValue Value { get; }
    }
}
