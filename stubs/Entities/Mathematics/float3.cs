// Stand-in for Unity.Mathematics.float3: a 3D float vector with its arithmetic and the conversions to and from Vector3.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float3(float v) : this(v, v, v)
        {
        }

        public static float3 zero => new float3(0f, 0f, 0f);

        /// <summary>Component 0, 1 or 2 (x, y, z).</summary>
        public float this[int index]
        {
            // An index outside 0 to 2 always throws ArgumentOutOfRangeException here, on get and
            // set. The package throws ArgumentException only when collection checks are enabled.
            get => index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new ArgumentOutOfRangeException(nameof(index));
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else if (index == 2) z = value;
                else throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);

        public static implicit operator float3(float v) => new float3(v);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);

        /// <summary>
        /// Formats with the invariant culture, unlike the package, which formats with the current
        /// culture.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"float3({x}f, {y}f, {z}f)");
    }
}
