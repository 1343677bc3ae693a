// Stand-in helper of the DOTween stand-in: the offsets of a shake, random but seeded by UnityEngine.Random, back to zero at the end.
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class Shake
    {
        private readonly Vector3[] _points;

        /// <summary>
        /// About <paramref name="vibrato"/> points a second, each turned from the opposite of the last by up to
        /// <paramref name="randomness"/> degrees; with fadeOut they shrink towards the end. The last point is zero.
        /// </summary>
        internal Shake(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut, bool flat)
        {
            int count = System.Math.Max(2, (int)System.Math.Round(vibrato * duration));
            _points = new Vector3[count + 1];
            var direction = flat
                ? Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)) * Vector3.right
                : Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), 0f) * Vector3.forward;
            for (int i = 1; i < count; i++)
            {
                float turn = Random.Range(-randomness, randomness);
                var rotation = flat ? Quaternion.Euler(0f, 0f, 180f + turn) : Quaternion.Euler(turn, 180f + Random.Range(-randomness, randomness), turn);
                direction = rotation * direction;
                if (flat)
                {
                    direction.z = 0f;
                }
                float fade = fadeOut ? 1f - (float)i / count : 1f;
                _points[i] = Vector3.Scale(direction.normalized, strength) * fade;
            }
        }

        /// <summary>The offset at progress <paramref name="t"/> (0..1): zero at both ends.</summary>
        internal Vector3 At(float t)
        {
            t = Mathf.Clamp01(t);
            int last = _points.Length - 1;
            float segment = t * last;
            int index = System.Math.Min((int)segment, last - 1);
            return Lerp.Vector3(_points[index], _points[index + 1], segment - index);
        }
    }
}
