/*
 * Polls input each frame for the UIDifficultyPanel on the same GameObject: Select clicks the
 * current button, Back fades the panel out, and horizontal movement steps the highlight with
 * wrap-around between 0 and MaxDiff. The panel sets CanMove and MaxDiff. Update does nothing while
 * CanMove is false, and skips navigation when MaxDiff is 0 or every button is hover-locked. A held
 * direction waits repeatDelay after its first step; other moves are limited to
 * inputActionsPerSecond.
 */
using UnityEngine;
using System;

namespace NORDEVEX.UI
{
    public class UIDifficultyPanelController : MonoBehaviour
    {
        [SerializeField] private float repeatDelay = 0.5f;
		[SerializeField] private float inputActionsPerSecond = 10;

        private int consecutiveMoveCount = 0;
        private Vector2 lastMoveVector;
        private float prevActionTime = 0;

        private bool canMove;
        private int maxDiff = 0;
        
        public bool CanMove 
        { 
            get => canMove;
            set => canMove = value;
        }
        
        public int MaxDiff
        {
            get => maxDiff;
            set => maxDiff = value;
        }
        
        private UIDifficultyPanel _difficultyPanel;
        
        /// <summary>
        /// True only when every button is hover-locked; an empty list also gives true.
        /// </summary>
        public bool LockControl
        {
            get
            {
                foreach (DifficultyButton btn in _difficultyPanel.ListButtons)
                {
                    if (!btn.button.IsLockHover)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        
        private void Start()
        {
            // The panel must sit on the same GameObject, and Update relies on this having run.
            _difficultyPanel =  GetComponent<UIDifficultyPanel>();
        }
        
        private void Update()
        {
            // GUARDS
            if (!canMove)
            {
                return;
            }
            
            if(_difficultyPanel.ListButtons.Count <= 0) return;
            HandleSelectController();
            HandleExitUI();
            // Select and Back are checked before this guard, so they still work when only
            // difficulty 0 is available.
            if(maxDiff == 0 || LockControl) return;
            HandleAxisController();
        }

        private void HandleAxisController()
        {
            float now = Time.unscaledTime;
            Vector2 input = global::Utilities.GetNavigationVector();

            // Releasing the stick resets the count, so the next press is treated as a fresh first
            // step.
            if (Mathf.Approximately(input.x, 0) && Mathf.Approximately(input.y, 0))
            {
                consecutiveMoveCount = 0;
                return;
            }

            // Example with repeatDelay 0.5 and 10 actions per second, holding right: the first
            // step fires once 0.1 seconds have passed since the last action and sets the count to
            // 1. The second step needs more than 0.5 seconds. From then on the count is above 1,
            // so steps repeat every 0.1 seconds.
            bool sameDir = Vector2.Dot(input, lastMoveVector) > 0;
            if (sameDir && consecutiveMoveCount == 1)
            {
                if (now <= prevActionTime + repeatDelay)
                    return;
            }
            else
            {
                if (now <= prevActionTime + 1f / inputActionsPerSecond)
                    return;
            }

            if (input != Vector2.zero)
            {
                // Only x moves the highlight; purely vertical input still updates the timing,
                // count and last vector.
                if (input.x != 0)
                {
                    HandleHorizontalNavigation(input.x);
                }
                if (!sameDir)
                {
                    consecutiveMoveCount = 0;
                }
                consecutiveMoveCount++;
                prevActionTime = now;
                lastMoveVector = input;
            }
        }

        private void HandleHorizontalNavigation(float hor)
        {
            // The current index comes from the current button's difficultyID and wraps at the
            // ends: with maxDiff 2, right from 2 goes to 0 and left from 0 goes to 2.
            int currIdx = (int)_difficultyPanel.CurrentDifficultyButton.difficultyID;
            
            int newIdx = currIdx;
            if (hor > 0)
            {
                newIdx = currIdx + 1;
                if (newIdx > maxDiff)
                {
                    newIdx = 0;
                }
            }
            else if (hor < 0)
            {
                newIdx = currIdx - 1;
                if (newIdx < 0)
                {
                    newIdx = maxDiff;
                }
            }

            DifficultyUberButton newBtn = _difficultyPanel.ListButtons[newIdx].button;
            _difficultyPanel.SetHighlight(newBtn);
        }

        private void HandleSelectController()
        {
            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                // GUARDS
                if (LockControl)
                {
                    return;
                }
                _difficultyPanel.CurrentDifficultyButton.button.Button.onClick?.Invoke();
                // Input stops here until the panel sets CanMove again when its show sequence
                // completes.
                canMove = false;
            }
        }

        private void HandleExitUI()
        {
            if (UIGetInputRewired.Instance.GetButtonDown("Back"))
            {
                canMove = false;
                _difficultyPanel.HideAnimated(null);
            }
        }
    }
}
