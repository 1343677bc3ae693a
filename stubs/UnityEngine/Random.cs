// Stand-in for UnityEngine.Random (the engine's global random generator), members that src/ calls.
using System;

namespace UnityEngine
{
    /// <summary>One global generator (System.Random); InitState seeds it so a run can be repeated.</summary>
    public static class Random
    {
        private static readonly object Gate = new object();
        private static System.Random _generator = new System.Random();

        /// <summary>Starts the generator again from seed.</summary>
        public static void InitState(int seed)
        {
            lock (Gate)
            {
                _generator = new System.Random(seed);
            }
        }

        /// <summary>A float in minInclusive..maxInclusive, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * Value01();

        /// <summary>An int in minInclusive..maxExclusive-1; minInclusive when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive == minInclusive)
            {
                return minInclusive;
            }
            lock (Gate)
            {
                if (maxExclusive > minInclusive)
                {
                    return (int)(minInclusive + (long)(_generator.NextDouble() * ((long)maxExclusive - minInclusive)));
                }
                // Reversed bounds: a value in maxExclusive+1..minInclusive, as the engine gives.
                return (int)(minInclusive - (long)(_generator.NextDouble() * ((long)minInclusive - maxExclusive)));
            }
        }

        /// <summary>A point spread evenly over the disc of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double r, angle;
                lock (Gate)
                {
                    r = Math.Sqrt(_generator.NextDouble());
                    angle = _generator.NextDouble() * 2.0 * Math.PI;
                }
                return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
            }
        }

        /// <summary>A float in 0..1, both ends included.</summary>
        private static float Value01()
        {
            lock (Gate)
            {
                return (float)(_generator.Next(0, 0x1000001) / (double)0x1000000);
            }
        }
    }
}
