/*
 * Drives the starting-item panel from controller input each frame while the panel reports CanMove
 * and has entries. Select replays a click on the current entry, Back fades the panel out, and the
 * horizontal axis moves the highlight left or right with wraparound. Axis input is rate-limited so
 * that a held direction takes one step, waits repeatDelay, then repeats at inputActionsPerSecond.
 */
using Rewired;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIStartingItemPanelController : MonoBehaviour
    {
        [SerializeField]
        private float repeatDelay = 0.5f;
        [SerializeField]
        private float inputActionsPerSecond = 10;

        private int consecutiveMoveCount;
        private Vector2 lastMoveVector;
        private float prevActionTime;
        private UIStartingItemPanel _uiStartingItemPanel;
        private ISoundPlayer _soundPlayer;
        private ICursorManager _cursorManager;

        /// <summary>
        /// The panel must sit on the same GameObject, because Update reads it every frame.
        /// </summary>
        private void Start()
        {
            _uiStartingItemPanel = GetComponent<UIStartingItemPanel>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
        }

        private void Update()
        {
            if (!_uiStartingItemPanel.CanMove)
            {
                return;
            }

            if (_uiStartingItemPanel.ListButton.Count <= 0)
            {
                return;
            }
   
            // Select is checked before Back and navigation in each frame.
            HandleSelectController();
            HandleExitUI();
            HandleAxisController();
        }

        private void HandleAxisController()
        {
            float now = Time.unscaledTime;
            Vector2 navigationVector = (Vector2)Utilities.GetNavigationVector();

            if (Mathf.Approximately(navigationVector.x, 0) && Mathf.Approximately(navigationVector.y, 0))
            {
                consecutiveMoveCount = 0;
                return;
            }

            // Vertical-only input still counts as a move for timing, even though only x triggers
            // navigation.
            bool sameDirection = Vector2.Dot(navigationVector, lastMoveVector) > 0;

            // consecutiveMoveCount is 1 only right after the first step of a held direction, so
            // only the second step waits repeatDelay. A new direction or later repeats use the
            // 1/inputActionsPerSecond gap. With 10 actions per second and 0.5 s delay, holding
            // right steps at t, after t+0.5, then every 0.1 s.
            if (sameDirection && consecutiveMoveCount == 1)
            {
                if (now <= prevActionTime + repeatDelay)
                {
                    return;
                }
            }
            else
            {
                if (now <= prevActionTime + 1f / inputActionsPerSecond)
                {
                    return;
                }
            }

            if (navigationVector != Vector2.zero)
            {
                // Basic menu navigation.
                if (navigationVector.x != 0)
                {
                    HandleHorizontalNavigation(navigationVector.x);
                }

                // Only moves the focus position once.
                if (!sameDirection)
                {
                    consecutiveMoveCount = 0;
                }
                ++consecutiveMoveCount;
                prevActionTime = now;
                lastMoveVector = navigationVector;
            }
        }
        
        /// <summary>
        /// With no current entry the highlight starts at index 0. Otherwise it wraps around: with 4
        /// entries, right from index 3 goes to 0 and left from 0 goes to 3.
        /// </summary>
        private void HandleHorizontalNavigation(float hor)
        {
            var currIndex = _uiStartingItemPanel.ListButton.FindIndex(x => _uiStartingItemPanel.CurrentStartingItem == x);
            var newIndex = currIndex;
            if (currIndex == -1)
            {
                newIndex = 0;
            }
            else if (hor > 0) // Right
            {
                newIndex = currIndex + 1;
                if (newIndex >= _uiStartingItemPanel.ListButton.Count)
                    newIndex = 0;
            }
            else if (hor < 0) // Left
            {
                newIndex = currIndex - 1;
                if (newIndex < 0)
                    newIndex = _uiStartingItemPanel.ListButton.Count - 1;
            }

            _uiStartingItemPanel.OnHighlight(_uiStartingItemPanel.ListButton[newIndex]);
        }

        private void HandleExitUI()
        {
            if (UIGetInputRewired.Instance.GetButtonDown("Back"))
            {
                _uiStartingItemPanel.HideAnimated(null);
            }
            
        }
        /// <summary>
        /// Replays the entry's click, so SelectItem runs through the listener wired in UpdateData
        /// and commits only if the entry is unlocked.
        /// </summary>
        private void HandleSelectController()
        {
            if(_uiStartingItemPanel.CurrentStartingItem == null)
                return;
            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
               _uiStartingItemPanel.CurrentStartingItem.EmitOnClickButton();
            }
            
        }
    }
}
