// Stand-in for Unity.Mathematics.float4x4: a 4x4 matrix kept by columns, with the transform builders src calls.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float4x4
    {
        public float4 c0;
        public float4 c1;
        public float4 c2;
        public float4 c3;

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3)
        {
            this.c0 = c0;
            this.c1 = c1;
            this.c2 = c2;
            this.c3 = c3;
        }

        /// <summary>The rigid transform: <paramref name="rotation"/>, then a move by <paramref name="translation"/>.</summary>
        public float4x4(float3x3 rotation, float3 translation)
        {
            c0 = new float4(rotation.c0.x, rotation.c0.y, rotation.c0.z, 0f);
            c1 = new float4(rotation.c1.x, rotation.c1.y, rotation.c1.z, 0f);
            c2 = new float4(rotation.c2.x, rotation.c2.y, rotation.c2.z, 0f);
            c3 = new float4(translation.x, translation.y, translation.z, 1f);
        }

        public float4x4(quaternion rotation, float3 translation) : this(new float3x3(rotation), translation)
        {
        }

        /// <summary>Scale, then rotation, then translation.</summary>
        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
        {
            var r = new float3x3(rotation);
            return new float4x4(
                new float4(r.c0.x * scale.x, r.c0.y * scale.x, r.c0.z * scale.x, 0f),
                new float4(r.c1.x * scale.y, r.c1.y * scale.y, r.c1.z * scale.y, 0f),
                new float4(r.c2.x * scale.z, r.c2.y * scale.z, r.c2.z * scale.z, 0f),
                new float4(translation.x, translation.y, translation.z, 1f));
        }

        public static float4x4 Scale(float x, float y, float z) => new float4x4(
            new float4(x, 0f, 0f, 0f),
            new float4(0f, y, 0f, 0f),
            new float4(0f, 0f, z, 0f),
            new float4(0f, 0f, 0f, 1f));
    }
}
