// Stand-in for NodeCanvas.BehaviourTrees.BehaviourTreeOwner: runs its own copy of a behaviour tree on this object, one tick a frame.
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees
{
    [RequireComponent(typeof(Blackboard))]
    public class BehaviourTreeOwner : MonoBehaviour
    {
        [SerializeField] private BehaviourTree _behaviour;

        private BehaviourTree _running;

        /// <summary>The tree asset; setting another stops the running copy, and the new one starts on the next tick.</summary>
        public BehaviourTree behaviour
        {
            get => _behaviour;
            set
            {
                if (_behaviour == value)
                {
                    return;
                }
                StopBehaviour();
                _behaviour = value;
            }
        }

        private void Update()
        {
            if (_behaviour == null)
            {
                return;
            }
            if (_running == null)
            {
                // Each owner runs a copy, so tasks keep their state per agent.
                _running = Instantiate(_behaviour);
            }
            _running.Tick(this, GetComponent<Blackboard>());
        }

        private void OnDisable() => StopBehaviour();

        private void StopBehaviour()
        {
            _running?.Stop();
            _running = null;
        }
    }
}
