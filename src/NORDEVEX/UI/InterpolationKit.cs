/*
 * Maps a progress value in 0..1 through a chosen easing curve: the In curves start slow, the Out
 * curves end slow, and the InOut curves are slow at both ends and symmetric about the midpoint.
 */
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Easing functions on 0..1.
    /// </summary>
    public static class InterpolationKit
    {
        /// <summary>
        /// The eased value of t (clamped to 0..1); 0 gives 0 and 1 gives 1 for every ease.
        /// </summary>
        public static float Ease(InterporlationEases ease, float t)
        {
            // Clamping first keeps every curve inside 0..1; without it, InQuad of -1 would give 1.
            t = Mathf.Clamp01(t);
            switch (ease)
            {
                case InterporlationEases.InQuad:
                    return t * t;
                case InterporlationEases.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case InterporlationEases.InOutQuad:
                    // Both halves meet at t = 0.5, where each gives 0.5; t = 0.25 gives 2 × 0.0625
                    // = 0.125.
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case InterporlationEases.InCubic:
                    return t * t * t;
                case InterporlationEases.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case InterporlationEases.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case InterporlationEases.InSine:
                    return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case InterporlationEases.OutSine:
                    return Mathf.Sin(t * Mathf.PI / 2f);
                case InterporlationEases.InOutSine:
                    return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                // Linear and any unlisted value return t unchanged.
                default:
                    return t;
            }
        }
    }
}
