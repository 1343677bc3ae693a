// Stand-in for SharpVoronoiLib.VoronoiSite and VoronoiPoint: a site of the plane with its cell's centroid, and a point.
using System.Collections.Generic;

namespace SharpVoronoiLib
{
    public class VoronoiSite
    {
        internal VoronoiSite(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; internal set; }

        public double Y { get; internal set; }

        /// <summary>The cell's corners in order; null until the plane is tessellated.</summary>
        internal List<VoronoiPoint> Cell { get; set; }

        /// <summary>The centroid of the site's cell (the site itself before tessellation or for an empty cell).</summary>
        public VoronoiPoint Centroid
        {
            get
            {
                if (Cell == null || Cell.Count == 0)
                {
                    return new VoronoiPoint(X, Y);
                }
                double area = 0, cx = 0, cy = 0;
                for (int i = 0; i < Cell.Count; i++)
                {
                    var a = Cell[i];
                    var b = Cell[(i + 1) % Cell.Count];
                    double cross = a.X * b.Y - b.X * a.Y;
                    area += cross;
                    cx += (a.X + b.X) * cross;
                    cy += (a.Y + b.Y) * cross;
                }
                if (System.Math.Abs(area) < 1e-12)
                {
                    // A degenerate cell: the mean of its corners.
                    double sx = 0, sy = 0;
                    foreach (var p in Cell)
                    {
                        sx += p.X;
                        sy += p.Y;
                    }
                    return new VoronoiPoint(sx / Cell.Count, sy / Cell.Count);
                }
                area *= 0.5;
                return new VoronoiPoint(cx / (6 * area), cy / (6 * area));
            }
        }
    }

    public class VoronoiPoint
    {
        internal VoronoiPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }
}
