// Stand-in helper of the DOTween stand-in: unclamped interpolation that lands exactly on the end value at t = 1.
using UnityEngine;

namespace DG.Tweening
{
    internal static class Lerp
    {
        internal static float Float(float a, float b, float t) => t == 1f ? b : t == 0f ? a : a + (b - a) * t;

        internal static Vector2 Vector2(Vector2 a, Vector2 b, float t) =>
            new Vector2(Float(a.x, b.x, t), Float(a.y, b.y, t));

        internal static Vector3 Vector3(Vector3 a, Vector3 b, float t) =>
            new Vector3(Float(a.x, b.x, t), Float(a.y, b.y, t), Float(a.z, b.z, t));

        internal static Color Color(Color a, Color b, float t) =>
            new Color(Float(a.r, b.r, t), Float(a.g, b.g, t), Float(a.b, b.b, t), Float(a.a, b.a, t));
    }
}
