// Stand-in for Unity.Mathematics.math: the math functions src calls.
#pragma warning disable CS8981 // the package's type names are lower-case
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public static float min(float x, float y) => x < y ? x : y;

        public static float max(float x, float y) => x > y ? x : y;

        public static int max(int x, int y) => x > y ? x : y;

        /// <summary><paramref name="x"/> held between <paramref name="a"/> and <paramref name="b"/>.</summary>
        public static float clamp(float x, float a, float b) => max(a, min(b, x));

        /// <summary>Where <paramref name="x"/> lies from <paramref name="a"/> (0) to <paramref name="b"/> (1), not clamped.</summary>
        public static float unlerp(float a, float b, float x) => (x - a) / (b - a);

        /// <summary>Maps <paramref name="x"/> from the range [a, b] to the range [c, d], not clamped.</summary>
        public static float remap(float a, float b, float c, float d, float x) => c + (d - c) * unlerp(a, b, x);

        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;

        /// <summary>The unit vector along <paramref name="x"/>; a zero vector gives NaNs, as under the package.</summary>
        public static float3 normalize(float3 x) => x * (1f / (float)Math.Sqrt(dot(x, x)));

        public static float acos(float x) => (float)Math.Acos(x);

        /// <summary>The unit forward vector (0, 0, 1).</summary>
        public static float3 forward() => new float3(0f, 0f, 1f);
    }
}
