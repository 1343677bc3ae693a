// Stand-in for NodeCanvas.Framework.ActionTask: an action that starts, updates each tick until EndAction, and stops.
using System;
using UnityEngine;

namespace NodeCanvas.Framework
{
    [Serializable]
    public abstract class ActionTask : Task
    {
        private Status _status = Status.Resting;
        private bool _running;

        protected virtual void OnExecute()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        protected virtual void OnStop()
        {
        }

        public void EndAction() => EndAction(true);

        /// <summary>Ends a running action with success or failure; OnStop runs. Ignored when the action is not running.</summary>
        public void EndAction(bool success)
        {
            if (_status != Status.Running)
            {
                return;
            }
            _status = success ? Status.Success : Status.Failure;
            OnStop();
        }

        /// <summary>
        /// One tick: the first starts the action (OnExecute); later ticks update it (OnUpdate) while it runs.
        /// An action ended between ticks reports its result on the next tick.
        /// </summary>
        internal Status Execute(Component agent, MonoBehaviour runner, IBlackboard blackboard)
        {
            if (_running)
            {
                if (_status == Status.Running)
                {
                    OnUpdate();
                }
                _running = _status == Status.Running;
                return _status;
            }
            if (!Set(agent, runner, blackboard))
            {
                return Status.Failure;
            }
            _status = Status.Running;
            OnExecute();
            _running = _status == Status.Running;
            return _status;
        }

        /// <summary>Stops a running action without a result (the graph stopped or moved on); OnStop runs.</summary>
        internal void Interrupt()
        {
            _running = false;
            if (_status == Status.Running)
            {
                _status = Status.Resting;
                OnStop();
            }
        }
    }
}
