// Stand-in for Unity.Mathematics.float2: a 2D float vector with its arithmetic and the conversions to and from Vector2.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2
    {
        public float x;
        public float y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);

        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);

        /// <summary>
        /// Formats with the invariant culture, so the decimal point is always a dot; the package
        /// uses string.Format with the current culture.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"float2({x}f, {y}f)");
    }
}
