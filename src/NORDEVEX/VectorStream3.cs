using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A polyline of points sampled along its length by a 0..1 parameter.
    /// </summary>
    [Serializable]
    public class VectorStream3
    {
        public Vector3[] stream = new Vector3[0];

        /// <summary>
        /// The point at t (clamped to 0..1) between the evenly spaced stream points, linearly
        /// interpolated. An empty stream gives zero.
        /// </summary>
        public Vector3 Sample(float t)
        {
            if (stream == null || stream.Length == 0)
            {
                return Vector3.zero;
            }

            if (stream.Length == 1)
            {
                return stream[0];
            }

            var position = Mathf.Clamp01(t) * (stream.Length - 1);
            var index = Mathf.Min(Mathf.FloorToInt(position), stream.Length - 2);
            return Vector3.Lerp(stream[index], stream[index + 1], position - index);
        }
    }
}
