// Stand-in for UnityEngine.Plane (the engine's infinite plane: unit normal and distance), members that src/ calls.
using System;

namespace UnityEngine
{
    public struct Plane
    {
        private Vector3 _normal;
        private float _distance;

        /// <summary>The plane through inPoint at right angles to inNormal.</summary>
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = Vector3.Normalize(inNormal);
            _distance = -Vector3.Dot(_normal, inPoint);
        }

        /// <summary>
        /// Where the ray meets the plane: enter is the distance along the ray; false when the ray is
        /// parallel (enter 0) or the plane is behind the ray's origin (enter negative).
        /// </summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, _normal);
            float ndot = -Vector3.Dot(ray.origin, _normal) - _distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
