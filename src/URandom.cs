using UnityEngine;

/// <summary>
/// A random stream of its own, so map, wave and shop rolls can be repeated from a seed without
/// touching the engine's global generator.
/// </summary>
public class URandom
{
    private readonly System.Random _random;

    /// <summary>
    /// Seeded from the engine's global generator, so seeding that (Random.InitState) repeats it.
    /// </summary>
    public URandom() : this(GenSeed())
    {
    }

    public URandom(int seed)
    {
        _random = new System.Random(seed);
    }

    /// <summary>
    /// A new seed drawn from the engine's global generator.
    /// </summary>
    public static int GenSeed()
    {
        return Random.Range(int.MinValue, int.MaxValue);
    }

    /// <summary>
    /// A new stream with a fresh seed from GenSeed.
    /// </summary>
    public static URandom CreateSeeded()
    {
        return new URandom(GenSeed());
    }

    /// <summary>
    /// A float in 0..1, 1 excluded.
    /// </summary>
    public float Next()
    {
        return (float)_random.NextDouble();
    }

    /// <summary>
    /// An int in min..max, both included (so Next(0, Count - 1) is an index of a list); min when
    /// max is below it.
    /// </summary>
    public int Next(int min, int max)
    {
        if (max <= min)
        {
            return min;
        }
        return _random.Next(min, max + 1);
    }

    /// <summary>
    /// A float between min and max.
    /// </summary>
    public float NextFloat(float min, float max)
    {
        return min + (max - min) * (float)_random.NextDouble();
    }

    /// <summary>
    /// True with the given chance (0..1): 0 never, 1 always.
    /// </summary>
    public bool Chancef(float chance)
    {
        if (chance <= 0f)
        {
            return false;
        }
        if (chance >= 1f)
        {
            return true;
        }
        return _random.NextDouble() < chance;
    }
}
