// Stand-in for the entity world's storage: the entities of a World and the component data and buffers each one holds.
using System;
using System.Collections.Generic;

namespace Unity.Entities
{
    internal sealed class EntityStore
    {
        private sealed class Slot
        {
            public int Version = 1;
            public bool Alive;
            public bool IsPrefab;
            public readonly Dictionary<Type, object> Components = new Dictionary<Type, object>();
        }

        /// <summary>A buffer as an entity holds it; Copy gives an instance its own elements.</summary>
        internal interface IBuffer
        {
            IBuffer Copy();
        }

        internal sealed class Buffer<T> : IBuffer where T : struct
        {
            public readonly List<T> Items = new List<T>();

            public IBuffer Copy()
            {
                var copy = new Buffer<T>();
                copy.Items.AddRange(Items);
                return copy;
            }
        }

        private readonly List<Slot> _slots = new List<Slot>();
        private readonly Stack<int> _free = new Stack<int>();

        /// <summary>Makes an entity with no components. A prefab entity is left out of queries; its instances are not prefabs.</summary>
        internal Entity Create(bool isPrefab)
        {
            int index;
            if (_free.Count > 0)
            {
                index = _free.Pop();
            }
            else
            {
                index = _slots.Count;
                _slots.Add(new Slot());
            }
            var slot = _slots[index];
            slot.Alive = true;
            slot.IsPrefab = isPrefab;
            return new Entity { Index = index, Version = slot.Version };
        }

        internal bool Exists(Entity entity) => Find(entity) != null;

        /// <summary>The components of a living entity; a destroyed or unknown entity throws, as under the package.</summary>
        internal Dictionary<Type, object> Components(Entity entity)
        {
            var slot = Find(entity);
            if (slot == null)
            {
                throw new ArgumentException($"The entity {entity} does not exist.");
            }
            return slot.Components;
        }

        internal Entity Instantiate(Entity prefab)
        {
            var source = Components(prefab);
            var instance = Create(false);
            var target = _slots[instance.Index].Components;
            foreach (var pair in source)
            {
                target[pair.Key] = pair.Value is IBuffer buffer ? buffer.Copy() : pair.Value;
            }
            return instance;
        }

        /// <summary>Destroys a living entity: its handle stops existing and its slot is reused under a new version. Others are ignored.</summary>
        internal void Destroy(Entity entity)
        {
            var slot = Find(entity);
            if (slot == null)
            {
                return;
            }
            slot.Alive = false;
            slot.Components.Clear();
            slot.Version++;
            _free.Push(entity.Index);
        }

        /// <summary>The living entities that are not prefabs and hold every one of <paramref name="types"/>, in index order.</summary>
        internal List<Entity> Query(Type[] types)
        {
            var result = new List<Entity>();
            for (int i = 0; i < _slots.Count; i++)
            {
                var slot = _slots[i];
                if (!slot.Alive || slot.IsPrefab)
                {
                    continue;
                }
                bool all = true;
                foreach (var type in types)
                {
                    if (!slot.Components.ContainsKey(type))
                    {
                        all = false;
                        break;
                    }
                }
                if (all)
                {
                    result.Add(new Entity { Index = i, Version = slot.Version });
                }
            }
            return result;
        }

        private Slot Find(Entity entity)
        {
            if (entity.Index < 0 || entity.Index >= _slots.Count)
            {
                return null;
            }
            var slot = _slots[entity.Index];
            return slot.Alive && slot.Version == entity.Version ? slot : null;
        }
    }
}
