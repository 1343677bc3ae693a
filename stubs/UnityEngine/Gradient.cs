// Stand-in for UnityEngine.Gradient (the engine's colour gradient over 0..1), members that src/ calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Colour keys and alpha keys over time 0..1, blended linearly between keys and held past the ends.
    /// A new gradient is opaque white throughout, as under the engine.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colorKeys.Clone();
            set => _colorKeys = Sorted(value, k => k.time);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphaKeys.Clone();
            set => _alphaKeys = Sorted(value, k => k.time);
        }

        /// <summary>
        /// This stub always blends linearly between keys, as Unity's default GradientMode.Blend
        /// does; it has no equivalent of Unity's Fixed mode, which steps from key to key without
        /// blending.
        /// </summary>
        public Color Evaluate(float time)
        {
            Vector4 rgb = EvaluateKeys(_colorKeys, k => k.time, k => new Vector4(k.color.r, k.color.g, k.color.b, 0f), time, new Vector4(1f, 1f, 1f, 0f));
            Vector4 alpha = EvaluateKeys(_alphaKeys, k => k.time, k => new Vector4(k.alpha, 0f, 0f, 0f), time, new Vector4(1f, 0f, 0f, 0f));
            return new Color(rgb.x, rgb.y, rgb.z, alpha.x);
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> timeOf)
        {
            var copy = keys == null ? new T[0] : (T[])keys.Clone();
            Array.Sort(copy, (p, q) => timeOf(p).CompareTo(timeOf(q)));
            return copy;
        }

        private static Vector4 EvaluateKeys<T>(T[] keys, Func<T, float> timeOf, Func<T, Vector4> valueOf, float time, Vector4 empty)
        {
            if (keys.Length == 0)
            {
                return empty;
            }
            if (time <= timeOf(keys[0]))
            {
                return valueOf(keys[0]);
            }
            for (int i = 1; i < keys.Length; i++)
            {
                float t1 = timeOf(keys[i]);
                if (time <= t1)
                {
                    float t0 = timeOf(keys[i - 1]);
                    Vector4 v0 = valueOf(keys[i - 1]);
                    Vector4 v1 = valueOf(keys[i]);
                    float s = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return new Vector4(
                        v0.x + (v1.x - v0.x) * s,
                        v0.y + (v1.y - v0.y) * s,
                        v0.z + (v1.z - v0.z) * s,
                        v0.w + (v1.w - v0.w) * s);
                }
            }
            return valueOf(keys[keys.Length - 1]);
        }
    }
}
