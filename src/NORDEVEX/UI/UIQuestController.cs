/*
 * Turns gamepad and keyboard input into a selection over UIQuest's filtered cells, treating Items
 * as a grid numberInRow cells wide with the back button below the last row. Each frame, Update
 * checks that the panel accepts input and that no cooldown is running. It then either handles the
 * focused back button or moves the selected index with throttled, auto-repeating axis input.
 * UpdateHoverQuestItem is the single place that changes the hover, the detail panel and the scroll
 * position, and UIQuest and UIQuestItem call it too after setting CurrentID. Pointer events and
 * this navigation code share back-button focus through isButtonBack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIQuestController : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Seconds a held direction waits before it starts repeating.
        /// </summary>
        [SerializeField] private float repeatDelay = 0.5f;

        /// <summary>
        /// Repeat rate once repeating; 10 allows at most one move every 0.1 seconds.
        /// </summary>
        [SerializeField] private float inputActionsPerSecond = 10f;

        /// <summary>
        /// Cooldown after the first selection and before focus leaves the back button.
        /// </summary>
        [SerializeField] private float delayMove = 0.2f;

        [SerializeField] private UIHandlePointer _handlePointerBackButton;

        [SerializeField] private UIListQuestCategoryTab listQuestCategoryTab;
        
        /// <summary>
        /// Index of the selected cell in UIQuest.Items; it is -1 until something selects a cell.
        /// </summary>
        private int currentID = -1;

        private UIQuest _uiQuest;

        /// <summary>
        /// Read once in Awake from the grid width; a value of 0 stops Update from handling input.
        /// </summary>
        private int numberInRow;

        /// <summary>
        /// Last cell passed to UpdateHoverQuestItem; when it is null, the next axis push selects
        /// cell 0.
        /// </summary>
        private UIQuestItem currentItem;

        /// <summary>
        /// True while the back button has focus; axis navigation is off then.
        /// </summary>
        private bool isButtonBack;

        private float timeCount;

        /// <summary>
        /// Moves made in the current direction since the direction last changed or was released.
        /// </summary>
        private int consecutiveMoveCount;
        private Vector2 lastMoveVector;
        private float prevActionTime;

        private ICursorManager _cursorManager;
        private UIScrollBarController _scrollBarController;
        private CustomHighlight _customHighlight;

        private ISoundPlayer _soundPlayer;

        public int CurrentID { get => currentID; set => currentID = value; }

        #endregion

        #region Unity Method

        private void Awake()
        {
            _uiQuest = GetComponent<UIQuest>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<CursorManager>();
            _scrollBarController = GetComponent<UIScrollBarController>();
            _customHighlight = _uiQuest.ButtonBack.GetComponent<CustomHighlight>();

            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();

            _customHighlight.UpdateHighlight(false);

            _handlePointerBackButton.OnEnter += HoverBackButton;
            _handlePointerBackButton.OnExit += UnHoverBackButton;

            numberInRow = _uiQuest.GetNumberInRow();
        }

        private void Update()
        {
            // Nothing to navigate while the panel is closed or hiding, when the filter shows no
            // cells, or when no cell fits in a row.
            if (!_uiQuest.CanMove) return;

            if (_uiQuest.Items.Count <= 0 || numberInRow == 0) return;

            // A running cooldown blocks all input until it reaches zero.
            if(timeCount > 0f)
            {
                timeCount -= Time.deltaTime;
                return;
            }

            HandleBackButton();
            HandleAxisController();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Select presses the back button; pushing up moves focus to the last shown cell.
        /// </summary>
        private void HandleBackButton()
        {
            if(!isButtonBack) return;
            if(UIGetInputRewired.Instance.GetButtonDown("Select")) 
            {
                _uiQuest.ButtonBack.onClick?.Invoke();
                UnHoverBackButton();
                return;
            }
            
            if(Utilities.GetNavigationVector().y > 0)
            {
                var lastIndex = _uiQuest.Items.Count - 1;
                currentID = lastIndex;
                UpdateHoverQuestItem(currentID >= 0 ? _uiQuest.Items[currentID] : null);

                // isButtonBack stays true until the delay ends, so axis navigation cannot also act
                // on the same up press.
                StartCoroutine(DelayOutButtonBack());
            }
        }

        private IEnumerator DelayOutButtonBack()
        {
            _customHighlight.UpdateHighlightController(false);
            yield return new WaitForSeconds(delayMove);
            isButtonBack = false;
            listQuestCategoryTab.Focused = true;
        }

        /// <summary>
        /// Throttles axis input. The first move in a direction is immediate but limited to
        /// inputActionsPerSecond; the second move in the same direction waits repeatDelay, and
        /// later ones repeat at the rate. With the defaults, holding right moves at 0 s, then after
        /// 0.5 s, then every 0.1 s.
        /// </summary>
        private void HandleAxisController()
        {
            if(isButtonBack) return;
            
            var currentTime = Time.unscaledTime;

            var axisVector = (Vector2)Utilities.GetNavigationVector();

            //Init first
            if (currentItem == null && axisVector != Vector2.zero)
            {
                // With nothing selected, the first push only selects cell 0 and starts the
                // delayMove cooldown.
                currentID = 0;
                UpdateHoverQuestItem(_uiQuest.Items.Count > 0 ? _uiQuest.Items[0] : null);
                timeCount = delayMove;
                return;
            }

            if(Mathf.Approximately(axisVector.x, 0) && Mathf.Approximately(axisVector.y, 0))
            {
                // Releasing the stick resets the count, so the next press gets the quick response
                // again.
                consecutiveMoveCount = 0;
                return;
            }
            
            // A positive dot product counts as the same direction even when the vectors differ
            // slightly.
            var isMoveVectorSame = Vector2.Dot(axisVector, lastMoveVector) > 0;
            if(isMoveVectorSame && consecutiveMoveCount == 1) {
                //There was a release && press in the same direction
                if (currentTime <= prevActionTime + repeatDelay) {
                    return;
                }
            } else { //Otherwise, respond immediately
                if (currentTime <= prevActionTime + 1 / inputActionsPerSecond) {
                    return;
                }
            }

            if (axisVector != Vector2.zero)
            {
                // On a diagonal, the horizontal part wins and the vertical part is ignored.
                if (axisVector.x != 0)
                {
                    HandleHorizontalNavigation(axisVector.x);
                }
                else if (axisVector.y != 0)
                {
                    HandleVerticalNavigation(axisVector.y);
                }
                
                // A new direction restarts the count at 1, which makes the next move in that
                // direction wait repeatDelay.
                if(!isMoveVectorSame) consecutiveMoveCount = 0;
                consecutiveMoveCount++;
                prevActionTime = currentTime;
                lastMoveVector = axisVector;
            }
            else
            {
                consecutiveMoveCount = 0;
            }
        }

        /// <summary>
        /// Up moves back one row and does nothing on the top row. Down moves forward one row; past
        /// the end, it lands on the last cell if the target row is partly filled, and otherwise
        /// focuses the back button. With 5 per row and 12 cells, down from 8 targets 13, whose row
        /// starts at 10 (below 12), so it goes to 11; down from 11 targets 16, whose row starts at
        /// 15, so the back button gets focus.
        /// </summary>
        private void HandleVerticalNavigation(float ver)
        {
            if (ver > 0) //Nav Up
            {
                var nextID = currentID - numberInRow;
                if (nextID < 0)
                {
                    nextID = currentID;
                }

                if (currentID != nextID)
                {
                    currentID = nextID;
                    UpdateHoverQuestItem(_uiQuest.Items[nextID]);
                }
            }
            else if (ver < 0) //Nav Down
            {
                var nextID = currentID + numberInRow;
                if (nextID >= _uiQuest.Items.Count)
                {
                    //Not full row
                    if (nextID / numberInRow * numberInRow < _uiQuest.Items.Count)
                    {
                        nextID = _uiQuest.Items.Count - 1;
                    }
                    else //Full row
                    {
                        if (!isButtonBack)
                        {
                            UpdateHoverQuestItem(null);
                            HoverBackButton();
                        }

                        return;
                    }
                }

                currentID = nextID;
                UpdateHoverQuestItem(_uiQuest.Items[nextID]);
            }
        }

        /// <summary>
        /// Left and right step through the flat list and wrap around; with 12 cells, right from 11
        /// goes to 0 and left from 0 goes to 11.
        /// </summary>
        private void HandleHorizontalNavigation(float hor)
        {
            if (hor > 0) //Nav Right
            {
                var nextID = currentID + 1;
                if (nextID >= _uiQuest.Items.Count)
                {
                    nextID = 0;
                }

                currentID = nextID;
                UpdateHoverQuestItem(_uiQuest.Items[nextID]);
            }
            else if (hor < 0) //Nav Left
            {
                var nextID = currentID - 1;
                if (nextID < 0)
                {
                    nextID = _uiQuest.Items.Count - 1;
                }

                currentID = nextID;
                UpdateHoverQuestItem(_uiQuest.Items[nextID]);
            }
        }

        /// <summary>
        /// Does nothing when no cells are shown. Otherwise it highlights _item, unhighlights every
        /// other shown cell, and shows the item's detail or hides the panel for null or an empty
        /// cell. It scrolls to the row of currentID rather than of _item, so callers set CurrentID
        /// first.
        /// </summary>
        public void UpdateHoverQuestItem(UIQuestItem _item)
        {
            if (_uiQuest.Items.Count <= 0) return;

            if (_item == null)
            {
                _uiQuest.HideDetail();
            }

            foreach (var quest in _uiQuest.Items)
            {
                if (_item == quest) //Hover this item
                {
                    if (quest.Data != null)
                    {
                        _uiQuest.ShowDetail(true, quest);
                    }
                    else 
                    {
                        _uiQuest.HideDetail();
                    }

                    // Compared with currentItem before it is replaced below, so the sound plays
                    // only when the highlighted cell changes.
                    if(quest != currentItem) _soundPlayer.PlayUISound(GameSoundID.UI_Button_OverArtifacts);
                    quest.EmitShowHover();
                }
                else
                {
                    quest.EmitHideHover();
                }
            }
            // For example, currentID 7 with 5 per row scrolls to row 1.
            _scrollBarController.AutoScroll(currentID / numberInRow);
            currentItem = _item;
        }

        /// <summary>
        /// Reached by pointer enter or by moving down off a full last row. The tab list is
        /// unfocused while the back button has focus and refocused when focus leaves it.
        /// </summary>
        private void HoverBackButton()
        {
            _soundPlayer.PlayUISound(GameSoundID.UI_Menu_OverBack);
            _customHighlight.UpdateHighlightController(true);
            UpdateHoverQuestItem(null);
            isButtonBack = true;
            listQuestCategoryTab.Focused = false;
        }

        private void UnHoverBackButton()
        {
            _customHighlight.UpdateHighlightController(false);
            isButtonBack = false;
            listQuestCategoryTab.Focused = true;
        }

        /// <summary>
        /// Removes the pointer handlers added in Awake.
        /// </summary>
        private void OnDestroy()
        {
            _handlePointerBackButton.OnEnter -= HoverBackButton;
            _handlePointerBackButton.OnExit -= UnHoverBackButton;
        }

        #endregion
    }
}
