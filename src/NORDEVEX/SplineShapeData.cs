using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A spline shape a weapon draws its path along, as the points of the spline.
    /// </summary>
    [Serializable]
    public class SplineShapeData
    {
        public SplineShapeID splineShapeID;
        public Vector3[] points;
    }
}
