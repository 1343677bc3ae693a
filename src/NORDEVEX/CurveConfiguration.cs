using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Placement of a slash curve around its target point.
    /// </summary>
    [Serializable]
    public struct CurveConfiguration
    {
        /// <summary>How far the target is pulled back toward the attacker before the curve is laid.</summary>
        public float handleAdjustmentDistance;
        /// <summary>Random roll of the curve around its forward axis, in degrees (min, max).</summary>
        public Vector2 rotationRandomRange;
        /// <summary>Offset of the curve's pivot from the target point.</summary>
        public Vector3 pivotTranslation;
        /// <summary>Point of the curve (0 to 1) that is brought onto the target.</summary>
        public float anchorValue;
    }
}
