// Stand-in for DG.Tweening.DOTween: makes tweens and sequences, kills them by id, and advances them every frame.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            EngineLoop.LateTick += Update;
            EngineLoop.Resetting += _tweens.Clear;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, Lerp.Float));

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills the tweens whose id or target is <paramref name="targetOrId"/>; with complete, they complete first.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int killed = 0;
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.active && tween.sequenceParent == null && (Equals(tween.id, targetOrId) || Equals(tween.target, targetOrId)))
                {
                    tween.Kill(complete);
                    killed++;
                }
            }
            return killed;
        }

        /// <summary>Registers a new tween, which plays from the next frame on.</summary>
        internal static T Add<T>(T tween) where T : Tween
        {
            _tweens.Add(tween);
            return tween;
        }

        private static void Update()
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.active && tween.sequenceParent == null)
                {
                    tween.Advance(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
            }
            _tweens.RemoveAll(t => !t.active || t.sequenceParent != null);
        }
    }
}
