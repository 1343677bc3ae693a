/*
 * A noise table set up with a size and URandom, then queried for noise values or cells by
 * coordinates.
 */
using JetBrains.Annotations;

namespace NORDEVEX
{
    public interface INoiseTable<T>
    {
        void Init(int InSize, global::URandom uRandom);
        float GetNoise(float u, float v);
        NoiseTableCell<T> GetCell(float x, float y);
    }
}
