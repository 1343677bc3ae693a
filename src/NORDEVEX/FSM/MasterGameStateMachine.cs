using System;

namespace NORDEVEX.FSM
{
    /// <summary>
    /// Holds the top-level phase (menu, start area, run) and tells listeners when it changes. One
    /// per container, built by the container.
    /// </summary>
    public class MasterGameStateMachine
    {
        private MasterGameState _currentState = MasterGameState.Pregame;
        private MasterGameState _previousState = MasterGameState.Pregame;

        public MasterGameState CurrentState => _currentState;

        /// <summary>
        /// The phase left by the last change; already the new phase's predecessor when
        /// OnStateChange runs.
        /// </summary>
        public MasterGameState PreviousState => _previousState;

        /// <summary>
        /// Raised after each change with the new phase.
        /// </summary>
        public event Action<MasterGameState> OnStateChange;

        /// <summary>
        /// Changing to the current phase does nothing.
        /// </summary>
        public void ChangeState(MasterGameState newState)
        {
            if (newState == _currentState)
            {
                return;
            }
            _previousState = _currentState;
            _currentState = newState;
            OnStateChange?.Invoke(newState);
        }
    }
}
