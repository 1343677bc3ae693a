// Stand-in for Unity.Mathematics.float4: a 4D float vector with its arithmetic, swizzles and the conversions to and from Vector4.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float2 xy => new float2(x, y);

        public float2 zw => new float2(z, w);

        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator Vector4(float4 v) => new Vector4(v.x, v.y, v.z, v.w);

        public override string ToString() => FormattableString.Invariant($"float4({x}f, {y}f, {z}f, {w}f)");
    }
}
