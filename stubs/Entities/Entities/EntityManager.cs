// Stand-in for Unity.Entities.EntityManager: makes, copies and destroys the entities of its World and keeps their component data.
using System;

namespace Unity.Entities
{
    /// <summary>
    /// Conversion cannot run the game's authoring, so a component the game sets on an entity that lacks it is added, and one
    /// it reads that the entity lacks reads as its default value.
    /// </summary>
    public struct EntityManager : IEquatable<EntityManager>
    {
        private readonly World _world;

        internal EntityManager(World world)
        {
            _world = world;
        }

        private EntityStore Store => _world.Store;

        public bool Exists(Entity entity) => Store.Exists(entity);

        /// <summary>A new entity with no components.</summary>
        public Entity CreateEntity() => Store.Create(false);

        /// <summary>A new entity with a copy of every component and buffer of <paramref name="srcEntity"/>.</summary>
        public Entity Instantiate(Entity srcEntity) => Store.Instantiate(srcEntity);

        /// <summary>Destroys the entity; one that no longer exists is ignored.</summary>
        public void DestroyEntity(Entity entity) => Store.Destroy(entity);

        public bool HasComponent<T>(Entity entity) => Store.Exists(entity) && Store.Components(entity).ContainsKey(typeof(T));

        /// <summary>Adds the component with its default value (an empty buffer for a buffer element type); one already there is kept.</summary>
        public void AddComponent<T>(Entity entity)
        {
            var components = Store.Components(entity);
            if (components.ContainsKey(typeof(T)))
            {
                return;
            }
            if (typeof(IBufferElementData).IsAssignableFrom(typeof(T)) && typeof(T).IsValueType)
            {
                components[typeof(T)] = Activator.CreateInstance(typeof(EntityStore.Buffer<>).MakeGenericType(typeof(T)));
            }
            else
            {
                components[typeof(T)] = default(T);
            }
        }

        /// <summary>Adds the component with <paramref name="componentData"/>, or sets it when the entity has it already.</summary>
        public void AddComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            Store.Components(entity)[typeof(T)] = componentData;
        }

        public void RemoveComponent<T>(Entity entity)
        {
            Store.Components(entity).Remove(typeof(T));
        }

        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData
        {
            return Store.Components(entity).TryGetValue(typeof(T), out var value) && value is T data ? data : default;
        }

        public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            Store.Components(entity)[typeof(T)] = componentData;
        }

        /// <summary>The entity's buffer of <typeparamref name="T"/>, live: what is added to it stays on the entity. A missing buffer is added empty.</summary>
        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct, IBufferElementData
        {
            var components = Store.Components(entity);
            if (!(components.TryGetValue(typeof(T), out var value) && value is EntityStore.Buffer<T> buffer))
            {
                buffer = new EntityStore.Buffer<T>();
                components[typeof(T)] = buffer;
            }
            return new DynamicBuffer<T>(buffer.Items);
        }

        /// <summary>A query for the entities that hold every one of <paramref name="requiredComponents"/>.</summary>
        public EntityQuery CreateEntityQuery(params Type[] requiredComponents) => new EntityQuery(_world, requiredComponents);

        public static bool operator ==(EntityManager lhs, EntityManager rhs) => ReferenceEquals(lhs._world, rhs._world);

        public static bool operator !=(EntityManager lhs, EntityManager rhs) => !(lhs == rhs);

        public bool Equals(EntityManager other) => this == other;

        public override bool Equals(object obj) => obj is EntityManager other && this == other;

        public override int GetHashCode() => _world == null ? 0 : _world.GetHashCode();
    }
}
