// Stand-in for Ara.AraTrail: the trail's points, laid at the object's position each frame while emitting and dropped after their lifetime; draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ara
{
    public class AraTrail : MonoBehaviour
    {
        public struct Point
        {
            public Vector3 position;
            public Vector3 velocity;
            public Vector3 normal;
            public Color color;
            public bool discontinuous;
            internal float birth;
        }

        public bool emit = true;

        [SerializeField] private float time = 1f;

        public List<Point> points = new List<Point>();

        /// <summary>Raised each frame once the points are updated, so scripts can change them.</summary>
        public event Action onUpdatePoints;

        private Vector3 _lastPosition;
        private bool _hasLastPosition;

        private void LateUpdate()
        {
            points.RemoveAll(p => Time.time - p.birth > time);
            Vector3 position = transform.position;
            if (emit)
            {
                Vector3 velocity = _hasLastPosition && Time.deltaTime > 0f ? (position - _lastPosition) / Time.deltaTime : Vector3.zero;
                points.Add(new Point
                {
                    position = position,
                    velocity = velocity,
                    normal = Vector3.up,
                    color = Color.white,
                    birth = Time.time
                });
            }
            _lastPosition = position;
            _hasLastPosition = true;
            onUpdatePoints?.Invoke();
        }
    }
}
