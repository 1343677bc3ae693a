using System;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Vector helpers for sight cones, angles and position-derived random seeds.
    /// </summary>
    public static class VectorKit
    {
        /// <summary>
        /// True when target lies outside the cone from origin along forward with the given
        /// half-angle in radians. A target at the origin is in sight.
        /// </summary>
        public static bool IsOutOfSight(float3 origin, float3 forward, float3 target, float halfAngleRadian)
        {
            float3 toTarget = target - origin;
            float lengthSq = math.dot(toTarget, toTarget);
            float forwardSq = math.dot(forward, forward);
            if (lengthSq < 1e-12f || forwardSq < 1e-12f)
            {
                return false;
            }

            float cos = math.dot(toTarget, forward) / (float)Math.Sqrt((double)lengthSq * forwardSq);
            float angle = (float)Math.Acos(math.clamp(cos, -1f, 1f));
            return angle > halfAngleRadian;
        }

        /// <summary>
        /// Angle in degrees from one vector to the other; when signed, negative for a clockwise
        /// turn seen from above (about the up axis).
        /// </summary>
        public static float Angle(Vector3 from, Vector3 to, bool signed)
        {
            float angle = Vector3.SignedAngle(from, to, Vector3.up);
            return signed ? angle : Math.Abs(angle);
        }

        /// <summary>
        /// A non-zero seed derived from the position, so the same location always gives the same
        /// random sequence.
        /// </summary>
        public static uint GetUSeed(float3 location)
        {
            unchecked
            {
                uint hash = 2166136261u;
                hash = (hash ^ (uint)BitConverter.SingleToInt32Bits(location.x)) * 16777619u;
                hash = (hash ^ (uint)BitConverter.SingleToInt32Bits(location.y)) * 16777619u;
                hash = (hash ^ (uint)BitConverter.SingleToInt32Bits(location.z)) * 16777619u;
                return hash == 0u ? 1u : hash;
            }
        }
    }
}
