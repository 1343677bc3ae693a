using System;
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Runs callbacks queued from outside the entity world inside the world's update, once each.
    /// A callback queued while the queue runs waits for the next update.
    /// </summary>
    public class TaskMasterSystem : SystemBase
    {
        private readonly List<Action> _callbacks = new List<Action>();
        private readonly List<Action> _running = new List<Action>();

        public void AddUpdateCallback(Action callback)
        {
            if (callback != null)
            {
                _callbacks.Add(callback);
            }
        }

        protected override void OnUpdate()
        {
            if (_callbacks.Count == 0)
            {
                return;
            }

            _running.AddRange(_callbacks);
            _callbacks.Clear();
            foreach (var callback in _running)
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            _running.Clear();
        }

        protected override void OnDestroy()
        {
            _callbacks.Clear();
        }
    }
}
