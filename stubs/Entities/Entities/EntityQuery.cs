// Stand-in for Unity.Entities.EntityQuery: finds, when asked, the entities of its World that hold the asked components (prefabs left out).
using System;
using Unity.Collections;

namespace Unity.Entities
{
    public sealed class EntityQuery
    {
        private readonly World _world;
        private readonly Type[] _types;

        internal EntityQuery(World world, Type[] types)
        {
            _world = world;
            _types = types;
        }

        public int CalculateEntityCount() => _world.Store.Query(_types).Count;

        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(_world.Store.Query(_types).ToArray());
    }
}
