// Stand-in for Unity.Transforms' components: an entity's position, rotation, scale and world matrix, as plain data.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct Translation : IComponentData
    {
        public float3 Value;
    }

    public struct Rotation : IComponentData
    {
        public quaternion Value;
    }

    public struct NonUniformScale : IComponentData
    {
        public float3 Value;
    }

    public struct CompositeScale : IComponentData
    {
        public float4x4 Value;
    }

    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;
    }
}
