// Stand-in for NodeCanvas.Framework.Task: the base of actions and conditions, bound to the agent and blackboard of the graph that runs it.
using System;
using System.Collections;
using ParadoxNotion;
using UnityEngine;

namespace NodeCanvas.Framework
{
    [Serializable]
    public abstract class Task
    {
        private Component _agent;
        private MonoBehaviour _runner;
        private bool _initialized;
        private string _initError;

        /// <summary>The component of the graph's owner that the task acts on.</summary>
        public Component agent => _agent;

        public string name => GetType().Name;

        /// <summary>Runs once, the first time the task is ticked with its agent; a returned text is an error that fails the task.</summary>
        protected virtual string OnInit() => null;

        /// <summary>Runs the coroutine on the graph's owner.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => _runner.StartCoroutine(routine);

        public void StopCoroutine(Coroutine routine) => _runner.StopCoroutine(routine);

        /// <summary>Binds the task to the owner that ticks it and initialises it the first time; false when OnInit reported an error.</summary>
        internal bool Set(Component agent, MonoBehaviour runner, IBlackboard blackboard)
        {
            _agent = agent;
            _runner = runner;
            if (!_initialized)
            {
                _initialized = true;
                ReflectionTools.BindParameters(this, blackboard);
                _initError = OnInit();
                if (_initError != null)
                {
                    Debug.LogError($"Task '{name}' couldn't be initialised: {_initError}");
                }
            }
            return _initError == null;
        }
    }
}
