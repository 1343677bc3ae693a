// Stand-in for DG.Tweening.Core.TweenerCore: the tweener of a value of type T1 (DOTween.To and the shortcuts).
using System;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly DOGetter<T2> _getter;
        private readonly DOSetter<T1> _setter;
        private readonly Func<T2, T2, float, T1> _evaluate;
        private readonly T2 _endValue;
        private T2 _startValue;

        /// <param name="evaluate">The value between start and end at eased progress t (unclamped, so Back and Incremental go past the end).</param>
        internal TweenerCore(DOGetter<T2> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T2, T2, float, T1> evaluate)
        {
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _evaluate = evaluate;
            this.duration = duration;
        }

        internal override void Startup() => _startValue = _getter();

        internal override void Apply(float t)
        {
            try
            {
                _setter(_evaluate(_startValue, _endValue, t));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                active = false;
            }
        }
    }
}
