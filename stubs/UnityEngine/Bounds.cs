// Stand-in for UnityEngine.Bounds (the engine's axis-aligned box: centre and extents), members that src/ calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        private Vector3 _center;
        private Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center
        {
            get => _center;
            set => _center = value;
        }

        /// <summary>Half the size.</summary>
        public Vector3 extents => _extents;

        public Vector3 size
        {
            get => _extents * 2f;
            set => _extents = value * 0.5f;
        }

        public Vector3 max => _center + _extents;

        public override string ToString() => $"Center: {_center}, Extents: {_extents}";
    }
}
