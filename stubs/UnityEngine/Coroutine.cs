// Stand-in for the engine's coroutines: Coroutine and the yield instructions, run by the stand-in frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs coroutines for the frame loop. Start pushes the routine onto the coroutine's own stack
    /// and advances it at once to its first yield. Advance steps the top enumerator, pushes a
    /// yielded IEnumerator as a nested routine, pops finished ones and records any other yielded
    /// value as the wait. Resume runs once after Update and once at end of frame, advancing each
    /// coroutine whose wait Ready reports over and ending those whose owner is gone or inactive.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private static readonly List<Coroutine> _running = new List<Coroutine>();

        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private int _waitFrame;
        private float _waitUntil;
        private MonoBehaviour _owner;

        internal IEnumerator Routine { get; private set; }
        internal string MethodName { get; set; }
        internal bool Done { get; private set; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { _owner = owner, Routine = routine };
            coroutine._stack.Push(routine);
            _running.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in _running)
            {
                if (c._owner == (object)owner && match(c))
                {
                    c.Done = true;
                }
            }
        }

        internal static void Reset() => _running.Clear();

        /// <summary>Resumes the coroutines whose wait is over: the frame's coroutine pass or its end-of-frame pass.</summary>
        internal static void Resume(bool endOfFrame)
        {
            foreach (var c in _running.ToArray())
            {
                if (c.Done)
                {
                    continue;
                }
                if (!c._owner || !c._owner.gameObject.activeInHierarchy)
                {
                    c.Done = true;
                    continue;
                }
                if ((c._wait is WaitForEndOfFrame) == endOfFrame && c.Ready())
                {
                    c.Advance();
                }
            }
            _running.RemoveAll(c => c.Done);
        }

        private bool Ready()
        {
            switch (_wait)
            {
                case null:
                    return Time.frameCount > _waitFrame;
                case WaitForEndOfFrame _:
                    return true;
                case WaitForSeconds _:
                    return Time.time >= _waitUntil;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case Coroutine other:
                    return other.Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > _waitFrame;
            }
        }

        private void Advance()
        {
            while (!Done)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Done = true;
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Done = true;
                    }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = current;
                _waitFrame = Time.frameCount;
                if (current is WaitForSeconds ws)
                {
                    _waitUntil = Time.time + ws.Seconds;
                }
                else if (current is CustomYieldInstruction custom && !custom.keepWaiting)
                {
                    continue;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _until = -1f;

        public WaitForSecondsRealtime(float time) => waitTime = time;

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f)
                {
                    _until = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < _until)
                {
                    return true;
                }
                _until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// A handler added after Complete has run is never called in this stub, unlike the engine,
        /// which calls a handler added to an already finished operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            progress = 1f;
            completed?.Invoke(this);
        }
    }
}
