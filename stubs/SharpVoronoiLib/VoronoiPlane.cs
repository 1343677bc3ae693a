// Stand-in for SharpVoronoiLib.VoronoiPlane: random sites on a rectangle, their Voronoi cells (the rectangle clipped by one half-plane per other site) and Lloyd relaxation.
using System;
using System.Collections.Generic;

namespace SharpVoronoiLib
{
    public enum PointGenerationMethod
    {
        Uniform,
        Gaussian
    }

    public enum BorderEdgeGeneration
    {
        MakeBorderEdges
    }

    public class VoronoiPlane
    {
        private readonly double _minX;
        private readonly double _minY;
        private readonly double _maxX;
        private readonly double _maxY;

        public VoronoiPlane(double minX, double minY, double maxX, double maxY)
        {
            _minX = minX;
            _minY = minY;
            _maxX = maxX;
            _maxY = maxY;
        }

        /// <summary>The sites; null until sites are generated.</summary>
        public List<VoronoiSite> Sites { get; private set; }

        /// <summary>
        /// Replaces the sites with <paramref name="amount"/> random ones inside the rectangle, drawn from the engine's Random:
        /// uniform over it, or gaussian around its centre (a sixth of each side as deviation, kept inside).
        /// </summary>
        public List<VoronoiSite> GenerateRandomSites(int amount, PointGenerationMethod method)
        {
            Sites = new List<VoronoiSite>(amount);
            for (int i = 0; i < amount; i++)
            {
                double x, y;
                if (method == PointGenerationMethod.Gaussian)
                {
                    x = Gaussian(_minX, _maxX);
                    y = Gaussian(_minY, _maxY);
                }
                else
                {
                    x = _minX + UnityEngine.Random.Range(0f, 1f) * (_maxX - _minX);
                    y = _minY + UnityEngine.Random.Range(0f, 1f) * (_maxY - _minY);
                }
                Sites.Add(new VoronoiSite(x, y));
            }
            return Sites;
        }

        /// <summary>Computes each site's cell and centroid.</summary>
        public void Tessellate(BorderEdgeGeneration borderEdgeGeneration)
        {
            if (Sites == null)
            {
                return;
            }
            foreach (var site in Sites)
            {
                site.Cell = ComputeCell(site);
            }
        }

        /// <summary>
        /// Lloyd relaxation: each pass moves every site toward its cell's centroid by <paramref name="strength"/> (1 moves it
        /// onto the centroid), then recomputes the cells. With <paramref name="reTessellate"/> false the cells of the last
        /// pass are not recomputed.
        /// </summary>
        public void Relax(int iterations = 1, float strength = 1f, bool reTessellate = true)
        {
            if (Sites == null)
            {
                return;
            }
            for (int i = 0; i < iterations; i++)
            {
                if (i > 0 || Sites.Exists(s => s.Cell == null))
                {
                    Tessellate(BorderEdgeGeneration.MakeBorderEdges);
                }
                foreach (var site in Sites)
                {
                    var c = site.Centroid;
                    site.X += (c.X - site.X) * strength;
                    site.Y += (c.Y - site.Y) * strength;
                }
            }
            if (reTessellate)
            {
                Tessellate(BorderEdgeGeneration.MakeBorderEdges);
            }
        }

        private double Gaussian(double min, double max)
        {
            double mean = (min + max) * 0.5;
            double deviation = (max - min) / 6.0;
            // Box-Muller from two uniform numbers; 1 - value keeps the logarithm finite.
            double u1 = 1.0 - UnityEngine.Random.Range(0f, 1f);
            double u2 = UnityEngine.Random.Range(0f, 1f);
            double normal = Math.Sqrt(-2.0 * Math.Log(Math.Max(u1, 1e-12))) * Math.Cos(2.0 * Math.PI * u2);
            return Math.Clamp(mean + normal * deviation, min, max);
        }

        /// <summary>The rectangle clipped, for every other site, to the half-plane nearer this site than that one.</summary>
        private List<VoronoiPoint> ComputeCell(VoronoiSite site)
        {
            var polygon = new List<VoronoiPoint>
            {
                new VoronoiPoint(_minX, _minY),
                new VoronoiPoint(_maxX, _minY),
                new VoronoiPoint(_maxX, _maxY),
                new VoronoiPoint(_minX, _maxY)
            };
            foreach (var other in Sites)
            {
                double nx = other.X - site.X;
                double ny = other.Y - site.Y;
                if (ReferenceEquals(other, site) || (nx == 0 && ny == 0))
                {
                    continue;
                }
                // Keep the points p with (p - mid) . n <= 0, mid being halfway between the two sites.
                double offset = ((other.X + site.X) * 0.5 * nx) + ((other.Y + site.Y) * 0.5 * ny);
                polygon = ClipPolygon(polygon, nx, ny, offset);
                if (polygon.Count == 0)
                {
                    break;
                }
            }
            return polygon;
        }

        /// <summary>Sutherland-Hodgman against the half-plane nx*x + ny*y &lt;= offset.</summary>
        private static List<VoronoiPoint> ClipPolygon(List<VoronoiPoint> polygon, double nx, double ny, double offset)
        {
            var result = new List<VoronoiPoint>();
            for (int i = 0; i < polygon.Count; i++)
            {
                var a = polygon[i];
                var b = polygon[(i + 1) % polygon.Count];
                double da = nx * a.X + ny * a.Y - offset;
                double db = nx * b.X + ny * b.Y - offset;
                if (da <= 0)
                {
                    result.Add(a);
                }
                if ((da < 0 && db > 0) || (da > 0 && db < 0))
                {
                    double t = da / (da - db);
                    result.Add(new VoronoiPoint(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t));
                }
            }
            return result;
        }
    }
}
