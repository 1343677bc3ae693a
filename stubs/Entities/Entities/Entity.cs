// Stand-in for Unity.Entities.Entity: the handle of an entity, an index and the version of the slot it names.
using System;

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;

        /// <summary>The handle that names no entity.</summary>
        public static Entity Null => new Entity();

        public static bool operator ==(Entity lhs, Entity rhs) => lhs.Index == rhs.Index && lhs.Version == rhs.Version;

        public static bool operator !=(Entity lhs, Entity rhs) => !(lhs == rhs);

        public bool Equals(Entity other) => this == other;

        public override bool Equals(object obj) => obj is Entity other && this == other;

        public override int GetHashCode() => Index;

        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }
}
