using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Where the trail of the running attack lies: its point, direction, rotation and shape.
    /// </summary>
    public struct WeaponTrailInfo
    {
        public Vector3 position;
        public Vector3 direction;
        public Quaternion rotation;
        public TrailPattern pattern;
    }
}
