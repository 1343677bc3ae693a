/*
 * Tracks whether the player is on keyboard and mouse, keyboard only, or gamepad, and shows or
 * hides the system cursor to match. Update leaves mouse mode when a non-mouse key or Rewired
 * button is pressed and the last active controller is a joystick or keyboard. It returns to mouse
 * mode whenever the pointer moves more than 2 pixels. It does nothing in some master game states,
 * while an inventory item is dragged, or while the control state is locked. Hiding can wait
 * m_Delay seconds in a coroutine, which showing cancels.
 */
using System.Collections;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using NORDEVEX;
using Rewired;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class CursorManager : MonoBehaviour, ICursorManager
    {
        /// <summary>
        /// Realtime seconds before a requested hide takes effect; 0 hides at once.
        /// </summary>
        [SerializeField] [Tooltip("How long of a delay to expect before showing the tooltip.")] [Range(0, 10)]
        private float m_Delay = 0.5f;

        /// <summary>
        /// Cleared by a non-mouse key press and set again by mouse movement; the switch to gamepad
        /// or keyboard-only requires it to be false.
        /// </summary>
        private bool isUsingMouse = true;

        /// <summary>
        /// Records whether this component last showed or hid the cursor, so repeated hides do
        /// nothing.
        /// </summary>
        private bool _isShowingCursor = true;
        private ControlState state;
        private Vector2 lastMousePosition;
        private bool isLockGameControlState;
        private bool isCharacterInitialized;
        private bool useUIGame;
        private IInventoryDragDropHandler inventoryDragDropHandler;

        public ControlState GameControlState
        {
            get { return state; }
            set { state = value; }
        }

        public bool IsCharacterInitialized
        {
            get => isCharacterInitialized;
            set => isCharacterInitialized = value;
        }

        public bool UseUIGame
        {
            get => useUIGame;
            set => useUIGame = value;
        }

        public bool IsUsingMouse => isUsingMouse;
        public bool IsLockGameControlState => isLockGameControlState;

        // Start is called before the first frame update
        void Start()
        {
            state = ControlState.KeyBoardMouse;

            // Update reads this handler every frame; Unity calls Start before the first Update, so
            // it is set by then.
            inventoryDragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
        }


        public void UpdateState(bool isVisible, ControlState newState)
        {
            if (isVisible)
            {
                ShowCursor();
            }
            else
            {
                HideCursor();
            }

            state = newState;
        }

        /// <summary>
        /// Losing focus returns to keyboard-and-mouse and shows the cursor directly, without the
        /// delay logic.
        /// </summary>
        void OnApplicationFocus(bool focus)
        {
            if (!focus)
            {
                // reset _controlState
                state = ControlState.KeyBoardMouse;

                // unhide cursor
                Cursor.visible = true;
            }
        }

        #region move to game rule and separated

        /// <summary>
        /// Locking hides the cursor immediately, with no delay. Unlocking does not show it; the
        /// next mouse movement seen by Update does.
        /// </summary>
        public void LockGameControlState(bool isLock)
        {
            isLockGameControlState = isLock;
            Cursor.lockState = isLock ? CursorLockMode.Locked : CursorLockMode.None;
            InternalHideCursor();
        }
        #endregion
        // Update is called once per frame
        void Update()
        {
            // During a reset, Home Zone and initial loading leave the cursor untouched.
            if (TAGameManager.Instance.CurrentMasterGameState == MasterGameState.Reset)
            {
                if (GameStateMachine.Instance.CurrentStateID == StateID.HomeZone || GameStateMachine.Instance.CurrentStateID == StateID.InitLoad)
                {
                    return;
                }
            }

            if (TAGameManager.Instance.CurrentMasterGameState == MasterGameState.EnterGame)
            {
                // Once the character is ready in-game, outside the title screen, the cursor is
                // left alone unless UI game mode is on.
                if (isCharacterInitialized && !GameStateMachine.Instance.IsState(StateID.Title) && !useUIGame)
                {
                    return;
                }
            }

            if (inventoryDragDropHandler.IsDragging)
                return;
            if (isLockGameControlState)
            {
                // Keeping the last position current while locked stops the unlock from looking
                // like a large mouse move.
                lastMousePosition = Input.mousePosition;
                return;
            }

            if (state == ControlState.KeyBoardMouse)
            {
                if (Input.anyKeyDown || UIGetInputRewired.Instance.GetAnyButton() ||
                    UIGetInputRewired.Instance.GetAnyNegativeButton())
                {
                    // Unity's anyKeyDown also fires for mouse buttons, so clicks are excluded here
                    // to stay in mouse mode.
                    if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) ||
                        UIGetInputRewired.Instance.StopInput)
                    {
                        return;
                    }

                    isUsingMouse = false;
                    lastMousePosition = Input.mousePosition;
                }

                if (UIGetInputRewired.Instance.LastActiveControllerType() ==
                    Rewired.ControllerType.Joystick && !isUsingMouse)
                {
                    // Change to controller
                    state = ControlState.Gamepad;
                    UpdateState(false, ControlState.Gamepad);
                }
                else if (UIGetInputRewired.Instance.LastActiveControllerType() ==
                         ControllerType.Keyboard && !isUsingMouse)
                {
                    // Change to keyboard
                    state = ControlState.KeyboardOnly;
                    UpdateState(false, ControlState.KeyboardOnly);
                }
            }
            else if (state == ControlState.KeyboardOnly)
            {
                // Between keyboard-only and gamepad, only the state changes; cursor visibility is
                // left as is.
                if (UIGetInputRewired.Instance.LastActiveControllerType() == Rewired.ControllerType.Joystick)
                {
                    // Change to controller
                    state = ControlState.Gamepad;
                }
            }
            else if (state == ControlState.Gamepad)
            {
                if (UIGetInputRewired.Instance.LastActiveControllerType() == ControllerType.Keyboard)
                {
                    state = ControlState.KeyboardOnly;
                }
            }

            // Threshold in screen pixels. Example: moving from (100,100) to (101,101) is about
            // 1.41 and is ignored, while moving to (103,100) is 3 and switches to the mouse.
            if ((lastMousePosition - (Vector2)Input.mousePosition).magnitude > 2f)
            {
                // Change to mouse
                state = ControlState.KeyBoardMouse;
                isUsingMouse = true;

                UpdateState(true, ControlState.KeyBoardMouse);
            }
        }

        void HideCursor()
        {
            if (m_Delay > 0)
            {
                // Started by name so InternalShowCursor can cancel it with
                // StopCoroutine("DelayedHide").
                StartCoroutine("DelayedHide");
            }
            else
            {
                InternalHideCursor();
            }
        }

        void ShowCursor()
        {
            InternalShowCursor();
        }

        IEnumerator DelayedHide()
        {
            // Realtime wait, so a time scale of 0 does not stall the hide.
            yield return new WaitForSecondsRealtime(m_Delay);
            InternalHideCursor();
        }

        void InternalHideCursor()
        {
            if (_isShowingCursor)
            {
                _isShowingCursor = false;
                Cursor.visible = false;
            }
        }

        void InternalShowCursor()
        {
            // Cancelling first stops an earlier pending hide from hiding the cursor right after it
            // is shown.
            StopCoroutine("DelayedHide");

            if (_isShowingCursor && Cursor.visible)
            {
                return;
            }

            _isShowingCursor = true;
            Cursor.visible = true;
        }
    }
}
