// Stand-in for DG.Tweening.Sequence: runs tweens and callbacks on its own timeline (Append after, Join alongside, callbacks at their times).
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<(float time, Tween tween, TweenCallback callback)> _items = new List<(float, Tween, TweenCallback)>();
        private float _lastInsertTime;
        private float _lastPosition = -1f;

        internal Sequence()
        {
            defaultEase = Ease.Linear;
        }

        public Sequence Append(Tween t) => Insert(duration, t);

        /// <summary>Runs <paramref name="t"/> alongside the tween or interval appended last.</summary>
        public Sequence Join(Tween t) => Insert(_lastInsertTime, t);

        /// <summary>
        /// Private in this stub, while DOTween's Sequence offers Insert publicly, along with
        /// Prepend and PrependInterval.
        /// </summary>
        private Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || !t.active || t.sequenceParent != null || t == this)
            {
                return this;
            }
            t.sequenceParent = this;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            _items.Add((atPosition, t, null));
            _lastInsertTime = atPosition;
            float end = atPosition + t.delay + t.TotalDuration;
            if (end > duration)
            {
                duration = end;
            }
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (callback == null)
            {
                return this;
            }
            _items.Add((atPosition, null, callback));
            if (atPosition > duration)
            {
                duration = atPosition;
            }
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            _lastInsertTime = duration;
            duration += interval;
            return this;
        }

        internal override void Startup()
        {
        }

        internal override void ApplyLoop(int loop, float loopPosition, bool fireCallbacks)
        {
            float p = loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - loopPosition : loopPosition;
            if (duration > 0f)
            {
                p = EaseAt(p / duration) * duration;
            }
            if (p >= _lastPosition)
            {
                Forward(p, fireCallbacks);
            }
            else
            {
                Backward(p);
            }
            _lastPosition = p;
        }

        internal override void BeginLoop(int loop)
        {
            if (loopType != LoopType.Yoyo)
            {
                Backward(0f);
                _lastPosition = -1f;
            }
        }

        internal override void Rewind()
        {
            base.Rewind();
            _lastPosition = -1f;
        }

        private void Forward(float to, bool fireCallbacks)
        {
            float from = _lastPosition;
            foreach (var (time, tween, callback) in _items.ToArray())
            {
                if (!active)
                {
                    return;
                }
                if (callback != null)
                {
                    if (fireCallbacks && time > from && time <= to)
                    {
                        Invoke(callback);
                    }
                    continue;
                }
                float local = to - time - tween.delay;
                if (local < 0f || (tween.IsComplete() && local >= tween.TotalDuration))
                {
                    continue;
                }
                tween.Goto(local, fireCallbacks);
            }
        }

        private void Backward(float to)
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                var (time, tween, _) = _items[i];
                if (tween == null || !tween.startupDone)
                {
                    continue;
                }
                float local = to - time - tween.delay;
                tween.Goto(local < 0f ? 0f : local, false);
            }
        }
    }
}
