// Stand-in for Dreamteck.Splines.SplineComputer: a Catmull-Rom curve through its points (world space), evaluated at a percent of its length in control points.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineComputer : MonoBehaviour
    {
        [SerializeField] private SplinePoint[] points = new SplinePoint[0];

        /// <summary>
        /// The sample at <paramref name="percent"/> (clamped to 0..1): each segment between two points takes an equal share,
        /// and the curve passes through every point. No point gives the object's position; one point gives that point.
        /// </summary>
        public SplineSample Evaluate(double percent)
        {
            if (points.Length == 0)
            {
                return new SplineSample { position = transform.position, percent = percent };
            }
            if (points.Length == 1)
            {
                return new SplineSample { position = points[0].position, percent = percent };
            }
            double t = Math.Clamp(percent, 0d, 1d) * (points.Length - 1);
            int i = Math.Min((int)Math.Floor(t), points.Length - 2);
            float u = (float)(t - i);
            Vector3 p1 = points[i].position;
            Vector3 p2 = points[i + 1].position;
            // The ends are extended by mirroring, so the curve starts and ends on the first and last points.
            Vector3 p0 = i > 0 ? points[i - 1].position : p1 + (p1 - p2);
            Vector3 p3 = i + 2 < points.Length ? points[i + 2].position : p2 + (p2 - p1);
            float u2 = u * u;
            float u3 = u2 * u;
            Vector3 position = 0.5f * ((2f * p1) + (-p0 + p2) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (-p0 + 3f * p1 - 3f * p2 + p3) * u3);
            return new SplineSample { position = position, percent = percent };
        }
    }

    [Serializable]
    public struct SplinePoint
    {
        public Vector3 position;

        public SplinePoint(Vector3 position)
        {
            this.position = position;
        }
    }

    public struct SplineSample
    {
        public Vector3 position;
        public double percent;
    }
}
