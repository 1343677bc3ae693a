/*
 * Gradient noise sampler in which each lattice cell holds four gradient vectors. A sample dots
 * each corner's gradient with the offset from that corner to the point, then blends the four
 * results bilinearly. GetRandom supplies those gradients as unit vectors at an angle of Next()
 * times 2π.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class GradientNoisePolicy : INoisePolicy<Vector2>
    {
        public float Sample(float x, float y, INoiseTable<Vector2> NoiseTable)
        {
            var cell = NoiseTable.GetCell(x, y);

            // Position inside the cell, e.g. x = 2.75 gives 0.75.
            var xCell = x % 1;
            var yCell = y % 1;
            var location = new Vector2(xCell, yCell);
            // Interpolates along x on the bottom (y=0) and top (y=1) rows, then between the rows
            // along y.
            return Mathf.Lerp(Mathf.Lerp(Vector2.Dot(cell.N00, location - new Vector2(0, 0)),
                                        Vector2.Dot(cell.N10, location - new Vector2(1, 0)),
                                        xCell),
                            Mathf.Lerp(Vector2.Dot(cell.N01, location - new Vector2(0, 1)),
                                        Vector2.Dot(cell.N11, location - new Vector2(1, 1)),
                                        xCell),
                            yCell);
        }

        public Vector2 GetRandom(URandom uRandom)
        {
            var angle = uRandom.Next() * Mathf.PI * 2;
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        }
    }
}
