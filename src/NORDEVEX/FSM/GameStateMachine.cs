using System;
using UnityEngine;

namespace NORDEVEX.FSM
{
    /// <summary>
    /// The in-run state machine (play, pause, level-up, inventory, stage clear, victory, game
    /// over). Runs early so Instance exists before other components subscribe in Awake or Start.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class GameStateMachine : MonoBehaviour
    {
        private static GameStateMachine _instance;

        /// <summary>
        /// The scene's state machine; found in the scene when asked for before it woke up.
        /// </summary>
        public static GameStateMachine Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GameStateMachine>();
                }
                return _instance;
            }
        }

        private bool _started;

        /// <summary>
        /// The game opens on its main menu. Not LOADING: leaving LOADING ends the loaded hero's
        /// immunity (CharacterManager), and no hero exists yet when the menu, the start area or a
        /// run first forces normal play.
        /// </summary>
        [SerializeField] private StateID initialState = StateID.MAINMENU;

        public readonly StateID stateNormal = StateID.NORMAL;
        public readonly StateID statePause = StateID.PAUSE;
        public readonly StateID inventoryManagementState = StateID.INVENTORY;
        public readonly StateID stageVictoryStage = StateID.STAGECLEAR;
        public readonly StateID victoryState = StateID.VICTORY;
        public readonly StateID gameoverState = StateID.DEAD;

        private StateID _currentStateID;

        /// <summary>
        /// Raised with the state just entered.
        /// </summary>
        public event Action<StateID> onStateEnter;

        /// <summary>
        /// Raised with the state left and the state about to be entered.
        /// </summary>
        public event Action<StateID, StateID> onStateExit;

        public StateID CurrentStateID => _currentStateID;

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            // A state already entered by a caller that ran before this Awake is kept.
            if (!_started)
            {
                _currentStateID = initialState;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public bool IsState(StateID stateID)
        {
            return _currentStateID == stateID;
        }

        public string CurrentStateName()
        {
            return _currentStateID.ToString();
        }

        /// <summary>
        /// Whether the machine may go from the current state to next. Once a run has ended (game
        /// over or final victory) only a new start of play (normal), loading or the main menu may
        /// follow; pausing is only possible from normal play.
        /// </summary>
        public bool CanChangeState(StateID next)
        {
            if (_currentStateID == StateID.DEAD || _currentStateID == StateID.VICTORY)
            {
                return next == StateID.NORMAL || next == StateID.LOADING || next == StateID.MAINMENU;
            }
            if (next == StateID.PAUSE)
            {
                return _currentStateID == StateID.NORMAL;
            }
            return true;
        }

        /// <summary>
        /// Changes state when the transition is allowed; onComplete runs after the new state has
        /// been entered. Returns false (and changes nothing) when the transition is refused.
        /// </summary>
        public bool ChangeState(StateID next, Action onComplete = null)
        {
            if (!CanChangeState(next))
            {
                return false;
            }
            SwitchTo(next);
            onComplete?.Invoke();
            return true;
        }

        /// <summary>
        /// Enters the state whatever the current one is.
        /// </summary>
        public void ForceChangeState(StateID next)
        {
            SwitchTo(next);
        }

        private void SwitchTo(StateID next)
        {
            _started = true;
            var previous = _currentStateID;
            onStateExit?.Invoke(previous, next);
            _currentStateID = next;
            onStateEnter?.Invoke(next);
        }
    }
}
