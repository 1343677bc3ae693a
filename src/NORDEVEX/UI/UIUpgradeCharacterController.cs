/*
 * Gamepad and keyboard navigation for the UIUpgradeCharacter on the same object. Each Update,
 * while the panel CanMove and has items, routes "Select" to Back, to Refund or to the current
 * item's PerformUpgrade, depending on focus. It then handles moving between the two buttons and
 * back into the list, and, unless the DelayMove lock is active, steps through the list with rate
 * limiting. Focus on a button is marked by isButtonBack or isButtonRefund together with a null
 * CurrentItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIUpgradeCharacterController : MonoBehaviour
    {
        [SerializeField] private float timeDelayMove;
        [SerializeField] private float repeatDelay = 0.5f;
        [SerializeField] private float inputActionsPerSecond = 10f;
        /// <summary>
        /// Counts steps in the same direction since the last release or direction change. It picks
        /// which delay applies to the next step.
        /// </summary>
        private int consecutiveMoveCount = 0;
        private Vector2 lastMoveVector = Vector2.zero;
        private float prevActionTime = 0;
        private UIUpgradeCharacter _uIUpgradeCharacter;
        private UIHandlePointer highlightButtonBack;
        private UIHandlePointer highlightButtonRefund;
        private ISoundPlayer _soundPlayer;
        private ICursorManager _cursorManager;
        private bool isButtonBack;
        private bool isButtonRefund;

        private void Start()
        {
            _uIUpgradeCharacter = GetComponent<UIUpgradeCharacter>();
            highlightButtonBack = _uIUpgradeCharacter.ButtonBack.GetComponent<UIHandlePointer>();
            highlightButtonRefund = _uIUpgradeCharacter.ButtonRefund.GetComponent<UIHandlePointer>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            highlightButtonBack.IsHover = false;
            highlightButtonRefund.IsHover = false;
        }

        private void Update()
        {
            if (!_uIUpgradeCharacter.CanMove) return;
            if (_uIUpgradeCharacter.ItemList.Count <= 0) return;
            if (_cursorManager.GameControlState == ControlState.Game)
            {
                // In the Game control state any button focus is dropped and the rest of the frame
                // is skipped.
                if (isButtonBack || isButtonRefund)
                {
                    ResetController();
                    return;
                }
            }

            // Select handlers run before movement, so a press acts on the focus as it was at the
            // start of the frame.
            HandleBackButton();
            HandleRefundButton();
            HandlePressUpgrade();
            HandleMoveButton();
            // Set by DelayMove after returning from the buttons to the list. It holds off list
            // stepping for timeDelayMove, so the same held input does not move on immediately.
            if (isMove) return;
            HandleAxisController();
        }

        private void HandleBackButton()
        {
            if (!isButtonBack || _uIUpgradeCharacter.CurrentItem != null) return;
            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                _uIUpgradeCharacter.ButtonBack.onClick?.Invoke();
            }
        }

        private void HandleRefundButton()
        {
            if (!isButtonRefund || _uIUpgradeCharacter.CurrentItem != null) return;
            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                _uIUpgradeCharacter.ButtonRefund.onClick?.Invoke();
            }
        }

        private void HandlePressUpgrade()
        {
            if (isButtonBack || isButtonRefund || _uIUpgradeCharacter.CurrentItem == null) return;
            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                _uIUpgradeCharacter.CurrentItem.PerformUpgrade();
            }
        }
        
        private void HandleAxisController()
        {
            float t = Time.unscaledTime;
            Vector2 moveVector = Utilities.GetNavigationVector();

            // Check for movement 
            if (Mathf.Approximately(moveVector.x, 0f) && Mathf.Approximately(moveVector.y, 0f))
            {
                // Releasing input resets the count, so the next press is treated as a fresh move.
                consecutiveMoveCount = 0;
                return;
            }

            // A positive dot product means the same general direction. Right after the first step
            // in a direction the wait is repeatDelay; otherwise it is 1/inputActionsPerSecond.
            // Holding down with the defaults steps at t = 0, next after 0.5 s, then every 0.1 s.
            bool sameMove = Vector2.Dot(moveVector, lastMoveVector) > 0;
            if (sameMove && consecutiveMoveCount == 1)
            {
                if (t <= prevActionTime + repeatDelay)
                {
                    return;
                }
            }
            else
            {
                if (t <= prevActionTime + 1f / inputActionsPerSecond)
                {
                    return;
                }
            }
            if (moveVector != Vector2.zero)
            {
                // Only the vertical component changes selection, but horizontal input still
                // updates the timing state.
                if (moveVector.y != 0f) HandleVerticalNavigation(moveVector.y);
                if (!sameMove) consecutiveMoveCount = 0;
                consecutiveMoveCount++;
                prevActionTime = t;
                lastMoveVector = moveVector;
            }
            else
            {
                consecutiveMoveCount = 0;
            }
        }


        private void HandleVerticalNavigation(float ver)
        {
            // With no current item, FindIndex returns -1. If no button has focus, the first item
            // is hovered and the step ends there.
            int currentIndex = _uIUpgradeCharacter.ItemList.FindIndex(x => _uIUpgradeCharacter.CurrentItem == x);
            if (currentIndex == -1 || _uIUpgradeCharacter.CurrentItem == null)
            {
                if (!isButtonBack && !isButtonRefund)
                {
                    _uIUpgradeCharacter.HoverPassiveItem(_uIUpgradeCharacter.ItemList[0]);
                    isButtonBack = false;
                    return;
                }
            }

            // Vertical steps are ignored while a button has focus. HandleMoveButton handles
            // leaving the buttons.
            if(isButtonBack || isButtonRefund) return;
            
            int nextIndex = currentIndex;
            // Up moves to the previous item, wrapping from the first to the last. Down past the
            // last item moves focus to Back instead of wrapping.
            if (ver > 0)
            {
                nextIndex = currentIndex - 1;

                if (nextIndex < 0)
                {
                    nextIndex = _uIUpgradeCharacter.ItemList.Count - 1;
                }
            }else if (ver < 0)
            {
                nextIndex = currentIndex + 1;

                if (nextIndex >= _uIUpgradeCharacter.ItemList.Count)
                {
                    // move button back
                    isButtonBack = true;
                    _uIUpgradeCharacter.HoverPassiveItem(null);
                    // hover button back
                    highlightButtonBack.IsHover = true;
                    _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.ShowNotice);
                    
                    
                    return;
                }
            }
            _uIUpgradeCharacter.HoverPassiveItem(_uIUpgradeCharacter.ItemList[nextIndex]);
        }
        public void HandleMoveButton()
        {
            // Returns only when both pointers are missing.
            if(highlightButtonBack == null && highlightButtonRefund == null ) return;
            
            Vector2Int vec = Utilities.GetNavigationVector();
            if (isButtonBack || isButtonRefund)
            {
                // Up from a focused button highlights the last item and clears both focus flags.
                // Because this runs before the isMove check in Update, the DelayMove lock already
                // applies in the same frame.
                if (vec.y > 0)
                {
                    if (_uIUpgradeCharacter.CurrentItem == null)
                    {
                        int count = _uIUpgradeCharacter.ItemList.Count;
                        _uIUpgradeCharacter.HoverPassiveItem(_uIUpgradeCharacter.ItemList[count-1]);
                        highlightButtonBack.IsHover = false;
                        isButtonBack = false;
                        highlightButtonRefund.IsHover = false;
                        isButtonRefund = false;
                        StartCoroutine(DelayMove()); 
                        return;   
                    }

                }
            }

            // Right moves focus from Back to Refund, and left moves it from Refund to Back.
            if (isButtonBack && vec.x > 0 && _uIUpgradeCharacter.CurrentItem == null)
            {
                HighlightButtonRefund();
            }
            else if (isButtonRefund && vec.x < 0 && _uIUpgradeCharacter.CurrentItem == null)
            {
                HighlightButtonBack();
            }
        }

        public void OutButtonBack()
        {
            isButtonBack = false;
            highlightButtonBack.IsHover = false;
        }
        public void OutButtonRefund()
        {
            isButtonRefund = false;
            highlightButtonRefund.IsHover = false;
        }

        public void HighlightButtonBack()
        {
            highlightButtonRefund.IsHover = false;
            isButtonRefund = false;
            highlightButtonBack.IsHover = true;
            isButtonBack = true;
            _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.ShowNotice);
        }

        public void HighlightButtonRefund()
        {
            highlightButtonBack.IsHover = false;
            isButtonBack = false;
            highlightButtonRefund.IsHover = true;
            isButtonRefund = true;
            _soundPlayer.PlayUISound(NORDEVEX.GameSoundID.ShowNotice);
        }

        private bool isMove;
        /// <summary>
        /// Waits timeDelayMove seconds of scaled game time, unlike the unscaled timing in
        /// HandleAxisController.
        /// </summary>
        private IEnumerator DelayMove()
        {
            isMove = true;
            yield return new WaitForSeconds(timeDelayMove);
            isMove = false;
        }
        
        public void ResetController()
        {
            // Clears both button focuses and their highlights, then clears the item highlight.
            OutButtonBack();
            OutButtonRefund();
            _uIUpgradeCharacter.HoverPassiveItem(null);
        }
    }
}
