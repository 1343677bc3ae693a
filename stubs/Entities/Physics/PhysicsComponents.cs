// Stand-in for Unity.Physics' body components: velocity, mass, gravity factor and collider of an entity, as plain data; nothing simulates them.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct PhysicsVelocity : IComponentData
    {
        public float3 Linear;
        public float3 Angular;
    }

    public struct PhysicsMass : IComponentData
    {
        public float InverseMass;
        public float3 InverseInertia;

        /// <summary>True when neither forces nor torques move the body: no inverse mass and no inverse inertia.</summary>
        public bool IsKinematic => InverseMass == 0f && InverseInertia.x == 0f && InverseInertia.y == 0f && InverseInertia.z == 0f;
    }

    public struct PhysicsGravityFactor : IComponentData
    {
        public float Value;
    }

    /// <summary>Marks an entity as having a collision shape; the shape itself is not kept.</summary>
    public struct PhysicsCollider : IComponentData
    {
    }
}
