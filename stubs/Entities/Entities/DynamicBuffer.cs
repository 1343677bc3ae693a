// Stand-in for Unity.Entities.DynamicBuffer<T>: a live view of an entity's buffer; what is added stays on the entity.
using System.Collections;
using System.Collections.Generic;

namespace Unity.Entities
{
    public struct DynamicBuffer<T> : IEnumerable<T> where T : struct
    {
        private readonly List<T> _items;

        internal DynamicBuffer(List<T> items)
        {
            _items = items;
        }

        public int Length => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        /// <summary>Appends <paramref name="elem"/> and returns its index.</summary>
        public int Add(T elem)
        {
            _items.Add(elem);
            return _items.Count - 1;
        }

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
