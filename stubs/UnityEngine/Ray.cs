// Stand-in for UnityEngine.Ray (the engine's half-line: origin and unit direction), members that src/ calls.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 _origin;
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin => _origin;

        /// <summary>Of unit length (zero when made with a zero direction).</summary>
        public Vector3 direction => _direction;

        public Vector3 GetPoint(float distance) => _origin + _direction * distance;
    }
}
