// Stand-in for Unity.Mathematics.quaternion: a rotation as a float4, with Euler in radians and the conversions to and from Quaternion.
#pragma warning disable CS8981 // the package's type names are lower-case
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct quaternion
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w)
        {
            value = new float4(x, y, z, w);
        }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        /// <summary>Rotation by z radians about Z, then x about X, then y about Y (the engine's Euler order).</summary>
        public static quaternion Euler(float x, float y, float z) => Quaternion.Euler(x * Mathf.Rad2Deg, y * Mathf.Rad2Deg, z * Mathf.Rad2Deg);

        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public override string ToString() => FormattableString.Invariant($"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)");
    }
}
