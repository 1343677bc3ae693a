// Stand-in for DG.Tweening.Ease and its easing functions: each maps 0..1 time to 0..1 progress.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Unset takes the tween's default (OutQuad for a tweener, Linear for a sequence).</summary>
    public enum Ease
    {
        /// <summary>
        /// Only these easings exist in this stub; DOTween's Ease also has the Sine, Expo, Circ,
        /// Elastic and other families and the In and InOut forms of most.
        /// </summary>
        Unset,
        Linear,
        OutQuad,
        OutCubic,
        InOutCubic,
        OutBack,
        InBounce,
        OutBounce,
        InOutBounce,
        Flash
    }

    internal static class EaseFunctions
    {
        /// <summary>
        /// The overshoot is fixed here, while DOTween lets SetEase set it for each tween.
        /// </summary>
        private const float BackOvershoot = 1.70158f;

        /// <summary>Flash flickers between start (0) and end (1): two flashes, so it ends back at the start.</summary>
        private const int FlashCount = 2;

        internal static float Evaluate(Ease ease, AnimationCurve curve, float t)
        {
            t = Mathf.Clamp01(t);
            if (curve != null)
            {
                return curve.Evaluate(t);
            }
            if (ease == Ease.Flash)
            {
                return Flash(t);
            }
            if (t >= 1f)
            {
                return 1f;
            }
            if (t <= 0f)
            {
                return 0f;
            }
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
                case Ease.OutBack:
                {
                    float u = t - 1f;
                    return 1f + (BackOvershoot + 1f) * u * u * u + BackOvershoot * u * u;
                }
                case Ease.InBounce:
                    return 1f - OutBounce(1f - t);
                case Ease.OutBounce:
                    return OutBounce(t);
                case Ease.InOutBounce:
                    return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default:
                    return t;
            }
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d)
            {
                return n * t * t;
            }
            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }

        private static float Flash(float t)
        {
            float steps = t * FlashCount;
            int step = Math.Min((int)steps, FlashCount - 1);
            float fraction = steps - step;
            return step % 2 == 0 ? fraction : 1f - fraction;
        }
    }
}
