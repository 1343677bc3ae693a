/*
 * Samples a noise table at x and y, and draws a random T from a URandom.
 */
using JetBrains.Annotations;

namespace NORDEVEX
{
    public interface INoisePolicy<T>
    {
        float Sample(float x, float y, INoiseTable<T> NoiseTable);
        T GetRandom(global::URandom uRandom);
    }
}
