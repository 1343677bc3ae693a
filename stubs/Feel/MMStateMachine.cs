// Stand-in for MoreMountains.Tools.MMStateMachine (Feel): a state machine over an enum that tells when its state changes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMStateMachine<T> where T : struct
    {
        /// <summary>The owner and the bus events of the machine are not used: changes are told through OnStateChange.</summary>
        public MMStateMachine(GameObject target, bool triggerEvents)
        {
        }

        public T CurrentState { get; private set; }

        /// <summary>Raised after each change of state.</summary>
        public event Action OnStateChange;

        /// <summary>Changing to the state the machine is already in does nothing.</summary>
        public void ChangeState(T newState)
        {
            if (EqualityComparer<T>.Default.Equals(newState, CurrentState))
            {
                return;
            }
            CurrentState = newState;
            OnStateChange?.Invoke();
        }
    }
}
