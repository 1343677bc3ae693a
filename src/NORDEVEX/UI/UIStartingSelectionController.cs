/*
 * Adds keyboard and gamepad navigation to the UIStartingSelection on the same GameObject. While
 * CanMove is true and there are navigable buttons, each frame it handles Select on confirm, then
 * Select on the current button, then Switch Right to jump to confirm, then throttled vertical
 * movement. isButtonConfirmed records whether focus is on the confirm button rather than a list
 * button. It is shared with UIStartingSelection through IsButtonConfirmed and
 * OnEnterButtonConfirmed. The first two handlers never both act in one frame because they need
 * opposite values of that flag.
 */
using System;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIStartingSelectionController : MonoBehaviour
    {
        /// <summary>
        /// Number of steps made in one held direction; reset to 0 when the stick or keys are
        /// released.
        /// </summary>
        private int     consecutiveMoveCount     = 0;
        private Vector2 lastMoveVector;
        private float   prevActionTime;
        private bool    isButtonConfirmed        = false;
        /// <summary>
        /// Delay before the second step while one direction is held; later steps use the 1 /
        /// inputActionsPerSecond interval.
        /// </summary>
        [SerializeField] private float repeatDelay = 0.5f;
        [SerializeField] private float inputActionsPerSecond = 10f;

        private UIStartingSelection _uiStartingSelection;
        private ISoundPlayer   _soundPlayer;
        private ICursorManager _cursorManager;

        public bool IsButtonConfirmed
        {
            get => isButtonConfirmed;
            set => isButtonConfirmed = value;
        }
        
        private void Start()
        {
            // Needs UIStartingSelection on the same GameObject.
            _uiStartingSelection = GetComponent<UIStartingSelection>();
            var container = CoreLifetimeScope.SharedContainer;
            _soundPlayer = container.Resolve<ISoundPlayer>();
            _cursorManager = container.Resolve<ICursorManager>();
        }

        private void Update()
        {
            if (!_uiStartingSelection.CanMove)
            {
                return;
            }
            
            if (_uiStartingSelection.ListButtonController.Count <= 0)
            {
                return;
            }

            HandleButtonConfirmed();
            HandleSelectController();
            HandleSwitchButtonConfirmed();
            HandleAxisController();
        }
        
        /// <summary>
        /// Uses unscaled time, so it works while the game is paused. With defaults, a new direction
        /// may step every 0.1 s. Holding a direction steps once, waits 0.5 s for the second step
        /// because the count is 1, then repeats every 0.1 s.
        /// </summary>
        private void HandleAxisController()
        {
            float thisTime = Time.unscaledTime;
            Vector2 axis = Utilities.GetNavigationVector();

            if (Mathf.Approximately(axis.x, 0) && Mathf.Approximately(axis.y, 0))
            {
                consecutiveMoveCount = 0;
                return;
            }

            // handles the case where the player acts in the same direction as the last input event
            bool sameDir = Vector2.Dot(axis, lastMoveVector) > 0;
            if (sameDir && consecutiveMoveCount == 1)
            {
                if (thisTime <= prevActionTime + repeatDelay) return;
            }
            else // new movement direction
            {
                if (thisTime <= prevActionTime + 1f / inputActionsPerSecond) return;
            }

            // The action is allowed, so:
            // - handle actual movement here
            if (axis != Vector2.zero)
            {
                // Only the vertical part moves focus; a horizontal input still updates the timing
                // state.
                if (Math.Abs(axis.y) > 0) HandleVerticalNavigation(axis.y);
                // if direction is the same from last frame, increase the consecutive count
                // otherwise restart the count
                consecutiveMoveCount = sameDir ? consecutiveMoveCount + 1 : 1;
                // book keeping
                prevActionTime = thisTime;
                lastMoveVector = axis;
            }
        }

        /// <summary>
        /// Positive ver moves up, to a lower index. From confirm, up goes to the last button and
        /// down to the first. Up from the first button wraps to the last; down from the last button
        /// moves focus to confirm. With no current button and focus not on confirm, focus only
        /// moves to confirm.
        /// </summary>
        private void HandleVerticalNavigation(float ver)
        {
            var currentPosition = _uiStartingSelection.ListButtonController.FindIndex(x => _uiStartingSelection.CurrentButton == x);
            if (currentPosition == -1 && !isButtonConfirmed)
            {
                isButtonConfirmed = true;
                _uiStartingSelection.ButtonConfirmedHandlePointer.IsHover = true;
                _uiStartingSelection.HideAllPanel();
                return;
            }
            if (isButtonConfirmed)
            {
                if (ver > 0)
                {
                    var count = _uiStartingSelection.ListButtonController.Count;
                    _uiStartingSelection.OnHighlight(_uiStartingSelection.ListButtonController[count - 1]);
                    isButtonConfirmed = false;
                }
                else if(ver < 0)
                {
                    _uiStartingSelection.OnHighlight(_uiStartingSelection.ListButtonController[0]);
                    isButtonConfirmed = false;
                }
                return;
            }
            if (ver > 0)
            {
                currentPosition -= 1;
                if (currentPosition < 0)
                {
                    currentPosition = _uiStartingSelection.ListButtonController.Count - 1;
                }
            }
            else if(ver < 0)
            {
                currentPosition += 1;
                if (currentPosition >= _uiStartingSelection.ListButtonController.Count)
                {
                    isButtonConfirmed = true;
                    _uiStartingSelection.HideAllPanel();
                    _uiStartingSelection.OnHighlight(null);
                    _uiStartingSelection.ButtonConfirmedHandlePointer.IsHover = true;
                    _soundPlayer.PlayUISound(GameSoundID.ENT_UI_MISC_CLICK2);
                    return;
                }
            }
            _uiStartingSelection.OnHighlight(_uiStartingSelection.ListButtonController[currentPosition]);
        }

        #region Input
        
        private void HandleButtonConfirmed()
        {
            if (!isButtonConfirmed)
            {
                return; 
            }
            
            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                // The click reaches HandleConfirmed, which acts only because the confirm pointer's
                // IsHover was set when focus moved here.
                _uiStartingSelection.ButtonConfirmed.onClick?.Invoke();
            }
        }

        public void OnEnterButtonConfirmed(bool isEnter)
        {
            // List highlights are cleared on both enter and exit.
            _uiStartingSelection.OnHighlight(null);
            isButtonConfirmed = isEnter;
        }

        private void HandleSelectController()
        {
            if (UIGetInputRewired.Instance.GetButtonDown("Select") && !isButtonConfirmed && _uiStartingSelection.CurrentButton)
            {
                _uiStartingSelection.CurrentButton.EmitOnClickButton();
            }
        }

        private void HandleSwitchButtonConfirmed()
        {
            // Jumps focus to confirm from any list button, doing the same steps as moving down
            // past the last button.
            if (UIGetInputRewired.Instance.GetButtonDown("Switch Right") && !isButtonConfirmed && _uiStartingSelection.CurrentButton)
            {
                isButtonConfirmed = true;
                _uiStartingSelection.HideAllPanel();
                _uiStartingSelection.OnHighlight(null);
                _uiStartingSelection.ButtonConfirmedHandlePointer.IsHover = true;
                _soundPlayer.PlayUISound(GameSoundID.ENT_UI_MISC_CLICK2);
            }
        }
        #endregion
        
    }
}
