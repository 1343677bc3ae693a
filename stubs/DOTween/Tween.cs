// Stand-in for DG.Tweening.Tween: the timeline shared by tweeners and sequences (delay, loops, ease, callbacks, kill).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        /// <summary>The id that DOTween.Kill(id) finds.</summary>
        public object id;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.Unset;
        internal AnimationCurve easeCurve;
        internal Ease defaultEase = Ease.OutQuad;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal bool isPlaying = true;
        internal bool active = true;
        internal object target;
        internal Sequence sequenceParent;

        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;

        internal bool startupDone;
        private bool _started;
        private bool _isComplete;
        private float _elapsedDelay;
        private bool _delayComplete;
        private int _loop;
        internal float fullPosition;

        /// <summary>The time reached within the current loop, without the delay.</summary>
        public float position { get; private set; }

        /// <summary>One loop, or all of them when loops are finite; the delay comes on top.</summary>
        internal float TotalDuration => duration * (loops < 0 ? 1 : Math.Max(1, loops));

        public void Kill(bool complete = false)
        {
            if (!active || sequenceParent != null)
            {
                return;
            }
            if (complete)
            {
                Complete();
                if (!active)
                {
                    return;
                }
            }
            active = false;
        }

        public void Complete()
        {
            if (!active || sequenceParent != null || _isComplete || loops < 0)
            {
                return;
            }
            _delayComplete = true;
            Goto(TotalDuration, true);
        }

        public bool IsComplete() => _isComplete;

        /// <summary>Reads the start values the first time the tween runs.</summary>
        internal abstract void Startup();

        /// <summary>Shows the loop <paramref name="loop"/> at <paramref name="loopPosition"/> seconds into it.</summary>
        internal abstract void ApplyLoop(int loop, float loopPosition, bool fireCallbacks);

        /// <summary>Called when a new loop begins (a sequence brings its children back for Restart).</summary>
        internal virtual void BeginLoop(int loop)
        {
        }

        internal Ease ResolvedEase => easeType == Ease.Unset ? defaultEase : easeType;

        internal float EaseAt(float t) => EaseFunctions.Evaluate(ResolvedEase, easeCurve, t);

        /// <summary>Advances a top-level tween by one frame.</summary>
        internal void Advance(float deltaTime)
        {
            if (!active || !isPlaying)
            {
                return;
            }
            if (IsTargetDestroyed())
            {
                active = false;
                return;
            }
            if (!_delayComplete)
            {
                _elapsedDelay += deltaTime;
                if (_elapsedDelay < delay)
                {
                    return;
                }
                deltaTime = _elapsedDelay - delay;
                _delayComplete = true;
            }
            Goto(fullPosition + deltaTime, true);
        }

        /// <summary>
        /// Moves the tween to <paramref name="to"/> seconds after its delay. With callbacks it fires OnStart the first
        /// time, OnUpdate, and OnComplete when it reaches its end; a top-level tween with auto-kill is then killed.
        /// </summary>
        internal void Goto(float to, bool fireCallbacks)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (fireCallbacks && !_started)
            {
                _started = true;
                Invoke(onStart);
                if (!active)
                {
                    return;
                }
            }
            if (to < 0f)
            {
                to = 0f;
            }
            int loopCount = loops < 0 ? -1 : Math.Max(1, loops);
            bool finished = loopCount > 0 && to >= duration * loopCount;
            int newLoop;
            float loopPosition;
            if (finished)
            {
                newLoop = loopCount - 1;
                loopPosition = duration;
                to = duration * loopCount;
            }
            else if (duration <= 0f)
            {
                newLoop = 0;
                loopPosition = 0f;
            }
            else
            {
                newLoop = (int)(to / duration);
                loopPosition = to - newLoop * duration;
            }
            while (_loop < newLoop)
            {
                ApplyLoop(_loop, duration, fireCallbacks);
                _loop++;
                BeginLoop(_loop);
            }
            _loop = newLoop;
            ApplyLoop(_loop, loopPosition, fireCallbacks);
            position = loopPosition;
            fullPosition = to;
            bool wasComplete = _isComplete;
            _isComplete = finished;
            if (!fireCallbacks)
            {
                return;
            }
            Invoke(onUpdate);
            if (finished && !wasComplete && active)
            {
                if (sequenceParent == null)
                {
                    isPlaying = false;
                }
                Invoke(onComplete);
                if (autoKill && sequenceParent == null)
                {
                    active = false;
                }
            }
        }

        /// <summary>Goes back to the start, showing the start values, and pauses.</summary>
        internal virtual void Rewind()
        {
            if (startupDone)
            {
                Goto(0f, false);
            }
            _loop = 0;
            _elapsedDelay = 0f;
            _delayComplete = false;
            isPlaying = false;
        }

        internal bool IsTargetDestroyed() => target is UnityEngine.Object unityObject && unityObject == null;

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
