using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A rectangle on the ground plane: x is world x, y is world z. Edges are inside.
    /// </summary>
    public struct LevelLayoutBound
    {
        public float2 min;
        public float2 max;

        public bool Contains(Vector3 position)
        {
            return position.x >= min.x && position.x <= max.x && position.z >= min.y && position.z <= max.y;
        }

        /// <summary>
        /// The nearest point inside the rectangle; the height is kept.
        /// </summary>
        public Vector3 Clamp(Vector3 position)
        {
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), position.y, Mathf.Clamp(position.z, min.y, max.y));
        }
    }
}
