// Stand-in for DOTween's shortcuts (DG.Tweening.ShortcutExtensions) on transforms, materials, lights and components that src calls.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only the shortcuts below exist in this stub; DOTween also has DORotate, DOLocalRotate,
    /// DOMoveX, DOPunchScale and many more.
    /// </summary>
    public static class ShortcutExtensions
    {
        // ---- Transform ----

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.position, v => target.position = v, endValue, duration);

        /// <summary>
        /// DOTween's DOMove, DOMoveY and DOLocalMove also take an optional snapping argument, which
        /// these stub overloads do not.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration) =>
            Vector(target, () => target.position, v =>
            {
                var p = target.position;
                p.y = v.y;
                target.position = p;
            }, new Vector3(0f, endValue, 0f), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        /// <summary>Shakes the local position and brings it back to where it was.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            DOShakePosition(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var shake = new Shake(duration, strength, vibrato, randomness, fadeOut, false);
            return Shaker(target, () => target.localPosition, v => target.localPosition = v, (start, _, t) =>
            {
                var p = start + shake.At(t);
                return snapping ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z)) : p;
            }, duration);
        }

        /// <summary>Shakes the local rotation (the offsets are Euler angles) and brings it back to where it was.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            // randomnessMode is ignored here, and this stub's enum has only Full, while DOTween
            // also has a Harmonic mode that gives a more balanced shake.
            var shake = new Shake(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut, false);
            var tween = new TweenerCore<Quaternion, Quaternion, VectorOptions>(() => target.localRotation, v => target.localRotation = v, Quaternion.identity, duration,
                (start, _, t) => t >= 1f ? start : start * Quaternion.Euler(shake.At(t)));
            tween.target = target;
            tween.defaultEase = Ease.Linear;
            return DOTween.Add(tween);
        }

        /// <summary>Jumps <paramref name="numJumps"/> times, <paramref name="jumpPower"/> high, while moving to <paramref name="endValue"/>.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            int jumps = numJumps < 1 ? 1 : numJumps;
            var jump = new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.position, v => target.position = v, endValue, duration, (start, end, t) =>
            {
                float phase = t * jumps;
                float hop = phase - Mathf.Floor(phase);
                var p = Lerp.Vector3(start, end, t) + Vector3.up * (jumpPower * 4f * hop * (1f - hop));
                return snapping ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z)) : p;
            });
            jump.target = target;
            jump.defaultEase = Ease.Linear;
            var sequence = DOTween.Sequence();
            sequence.target = target;
            return sequence.Append(jump);
        }

        // ---- Material ----

        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, int propertyID, float duration) =>
            Float(target, () => target.GetFloat(propertyID), v => target.SetFloat(propertyID, v), endValue, duration);

        // ---- Light ----

        public static TweenerCore<float, float, FloatOptions> DOIntensity(this Light target, float endValue, float duration) =>
            Float(target, () => target.intensity, v => target.intensity = v, endValue, duration);

        // ---- Component ----

        /// <summary>Kills the tweens whose target is the component; with complete, they complete first.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // ---- shared by the shortcuts ----

        internal static TweenerCore<float, float, FloatOptions> Float(Object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var tween = new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, Lerp.Float);
            tween.target = target;
            return DOTween.Add(tween);
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector(Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            var tween = new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, Lerp.Vector3);
            tween.target = target;
            return DOTween.Add(tween);
        }

        internal static Tweener Shaker(Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, System.Func<Vector3, Vector3, float, Vector3> evaluate, float duration)
        {
            var tween = new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, Vector3.zero, duration, evaluate);
            tween.target = target;
            tween.defaultEase = Ease.Linear;
            return DOTween.Add(tween);
        }
    }
}
