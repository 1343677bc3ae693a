// Stand-in for DOTween's chained settings (DG.Tweening.TweenSettingsExtensions): ease, update mode, loops, callbacks, play.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// DOTween's SetEase also has overloads for an overshoot, an amplitude and period, an
        /// AnimationCurve and a custom function; this stub has only this one.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.easeType = ease;
            t.easeCurve = null;
            return t;
        }

        /// <summary>True runs the tween on unscaled time, so it plays while the game is paused.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t.sequenceParent == null && !t.startupDone)
            {
                t.loops = loops;
                t.loopType = loopType;
            }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && t.sequenceParent == null)
            {
                t.isPlaying = true;
            }
            return t;
        }
    }
}
