/*
 * Drives gamepad and keyboard navigation of the armory grid's highlight cell and of the
 * lock/unlock item-list buttons. Awake resolves the management screen, highlighter, cursor manager
 * and tooltip manager from a shared container. Update then polls Rewired buttons each frame and
 * handles page switching, Select and Back first. After that it runs a small flag-driven state
 * machine. isHighlight means the grid cursor is active, canMoveHighlightObj gates movement, and
 * isChangeTypeItemList means focus is on the list-type buttons. Stepping past the last row hands
 * focus to those buttons, and negative vertical input there hands it back. A GamePlay control
 * state drops either kind of focus.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NORDEVEX
{
    public class UIArmoryRoomController : MonoBehaviour
    {
        [SerializeField] private global::NORDEVEX.UI.InventoryGrid armoryGrid;
        /// <summary>
        /// Held input: the first step is throttled by 1/inputActionsPerSecond (0.1 s at 10). The
        /// second step in the same direction waits repeatDelay (0.5 s). Later steps fall back to
        /// the 0.1 s rate.
        /// </summary>
        [SerializeField] private float repeatDelay = 0.5f;
        [SerializeField] private float inputActionsPerSecond = 10;
        [SerializeField] private global::NORDEVEX.UI.UIChangeTypeItemList _changeTypeItemList;

        [Header("UI Page")] 
        [SerializeField] private global::NORDEVEX.UI.UIPage _page;
        
        private IArmoryRoomManagementScreen _armoryRoomManagementScreen;
        private IArmoryShopHighlighter _highlighter;
        private ICursorManager _cursorManager;
        private UI.IArmoryRoomTooltipManager _armoryRoomTooltipManager;
        /// <summary>
        /// Steps taken in the current held direction. Reset to 0 on release or on a change of
        /// direction.
        /// </summary>
        private int consecutiveMoveCount = 0;
        private Vector2 lastMoveVector = Vector2.zero;
        private float prevActionTime = 0.0f;
        /// <summary>
        /// Cached once in Awake, so later changes to the screen's grid size are not picked up.
        /// </summary>
        private Vector2Int gridSize;
        private bool isHighlight;
        /// <summary>
        /// Stays false for 0.2 s after the cursor is activated or focus returns from the list
        /// buttons. This keeps that input from also moving the cursor.
        /// </summary>
        private bool canMoveHighlightObj;
        private bool pressKey;
        private bool isChangeTypeItemList;

        private void Awake()
        {
            // The shared container must already have these registrations when Awake runs, or
            // resolving fails.
            _armoryRoomManagementScreen = VContainer.IObjectResolverExtensions.Resolve<IArmoryRoomManagementScreen>(CoreLifetimeScope.SharedContainer);
            _highlighter = _armoryRoomManagementScreen.Highlighter;
            _cursorManager = VContainer.IObjectResolverExtensions.Resolve<ICursorManager>(CoreLifetimeScope.SharedContainer);
            _armoryRoomTooltipManager = VContainer.IObjectResolverExtensions.Resolve<UI.IArmoryRoomTooltipManager>(CoreLifetimeScope.SharedContainer);
            gridSize = _armoryRoomManagementScreen.GridSize;

            isHighlight = false;
        }

        private void Update()
        {
            // This runs before the early return below, so while the list buttons have focus
            // outside gameplay the EventSystem selection is cleared every frame.
            if (isChangeTypeItemList && _cursorManager.GameControlState != ControlState.GamePlay)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            // Nothing else is handled until the highlighter has a highlight cell object.
            if (_highlighter.HighlightCellObject == null)
            {
                return;
            }
            
            HandleSwitchPage();
            
            // Select acts only when the highlighted item is an ArmoryPlaceItem. It returns either
            // way, so a frame with Select never also navigates.
            if (UI.UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                if (_highlighter.CurrentHighlightedItem &&_highlighter.CurrentHighlightedItem is ArmoryPlaceItem)
                {
                    _armoryRoomTooltipManager.MouseEnter = false;
                    _highlighter.OnHighlightCell();
                    _armoryRoomManagementScreen.CheckUnlockItem();
                }

                return;
            }

            if (UI.UIGetInputRewired.Instance.GetButtonDown("Back"))
            {
                // Back only does something when a tooltip is showing and locked. It unlocks it,
                // re-highlights if the mouse is over the item (reassigning the same data through
                // the setter) or otherwise hides and clears the tooltip, and then unpins.
                if (_armoryRoomTooltipManager.IsShowingTooltip && _armoryRoomTooltipManager.LockTooltip)
                {
                    _armoryRoomTooltipManager.LockTooltip = false;
                    if (_armoryRoomTooltipManager.MouseEnter)
                    {
                        _highlighter.OnHighlightCell();
                        _armoryRoomTooltipManager.CurrentItemData = _armoryRoomTooltipManager.CurrentItemData;
                    }
                    else
                    {
                        _armoryRoomTooltipManager.GetTooltip().Hide(disable: false);
                        _armoryRoomTooltipManager.CurrentItemData = null;
                    }
                    _armoryRoomManagementScreen.ArmoryShopGrid.ArmoryShopHighlighter.UnPin();
                }
                
                return;
            }

            // This runs before the dispatch below. It can set isHighlight and clear
            // isChangeTypeItemList within the same frame.
            HandleSwitchItemList();

            // Order matters. Gameplay control first drops the grid highlight, otherwise it drops
            // list-button focus. Outside gameplay, any navigation input with nothing focused
            // activates the cursor without moving it. Only an active, movable cursor navigates.
            if (_cursorManager.GameControlState == ControlState.GamePlay && isHighlight)
            {
                Unhighlight();
            }
            else if(_cursorManager.GameControlState == ControlState.GamePlay && isChangeTypeItemList)
            {
                _changeTypeItemList.HideHoverAllButton();
                isChangeTypeItemList = false;
            }
            else if (_cursorManager.GameControlState != ControlState.GamePlay && isHighlight == false 
                && global::Utilities.GetNavigationVector() != Vector2Int.zero && !isChangeTypeItemList)
            {
                Highlight();
            }
            else if (isHighlight && canMoveHighlightObj)
            {
                HandleAxisController();
            }
        }

        /// <summary>
        /// Clears both cursor flags, so movement needs a fresh Highlight before it works again.
        /// </summary>
        private void Unhighlight()
        {
            isHighlight = false;
            canMoveHighlightObj = false;
            _highlighter.UnHighlightObject();
        }
        
        private void Highlight()
        {
            isHighlight = true;
            _changeTypeItemList.HideHoverAllButton();
            // A hidden cell with no highlighted item starts the cursor at (0,0) and blocks
            // movement for 0.2 s. Otherwise the existing cell is shown again and movement is
            // allowed at once.
            if (!_highlighter.HighlightCellObject.activeSelf && _highlighter.CurrentHighlightedItem == null)
            {
                _highlighter.UpdateHighlightCell(Vector2Int.zero);
                StartCoroutine(Delay());
            }
            else
            {
                _highlighter.OnHighlightCell();
                canMoveHighlightObj = true;
            }
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so with Time.timeScale at 0 the flag is not restored.
        /// </summary>
        private System.Collections.IEnumerator Delay()
        {
            yield return new WaitForSeconds(0.2f);
            canMoveHighlightObj = true;
        }

        private void HandleAxisController()
        {
            // Any navigation input while a tooltip is locked unlocks and unpins it before moving.
            if (_armoryRoomTooltipManager.LockTooltip && global::Utilities.GetNavigationVector() != Vector2Int.zero)
            {
                _armoryRoomTooltipManager.LockTooltip = false;
                _armoryRoomManagementScreen.ArmoryShopGrid.ArmoryShopHighlighter.UnPin();
            }
            Vector2 inputMove = global::Utilities.GetNavigationVector();
            float now = Time.unscaledTime;
            // Releasing the input resets the count, so the next press is treated as a first step.
            if (Mathf.Approximately(inputMove.x, 0.0f) && Mathf.Approximately(inputMove.y, 0.0f))
            {
                consecutiveMoveCount = 0;
                return;
            }

            // A positive dot product means the same direction. Reversing (1,0) against (-1,0)
            // gives -1, and a perpendicular change gives 0, so both count as new directions.
            bool isSameAxis = Vector2.Dot(inputMove, lastMoveVector) > 0;

            // Trace for a held right input: step 1 waits 0.1 s, so count becomes 1. Step 2 needs
            // 0.5 s, so count becomes 2. Step 3 and later wait 0.1 s each.
            if (isSameAxis && consecutiveMoveCount == 1)
            {
                if (now <= prevActionTime + repeatDelay)
                {
                    return;
                }
            }
            else
            {
                if (now <= prevActionTime + 1.0f / inputActionsPerSecond)
                {
                    return;
                }
            }

            if (inputMove != Vector2.zero)
            {
                // Horizontal takes priority, so a diagonal such as (1,1) moves only sideways.
                if (inputMove.x != 0)
                {
                    HandleHorizontalNavigation((int)inputMove.x);
                }
                else if (inputMove.y != 0)
                {
                    HandleVerticalNavigation((int)inputMove.y);
                }

                if (!isSameAxis)
                {
                    consecutiveMoveCount = 0;
                }

                ++consecutiveMoveCount;
                prevActionTime = now;
                lastMoveVector = inputMove;
            }
            else
            {
                consecutiveMoveCount = 0;
            }
        }

        private void HandleVerticalNavigation(int ver)
        {
            // Grid coordinates are the truncated local x and z of the highlight object, so one
            // local unit equals one cell.
            Vector2Int prevPos = new Vector2Int((int)_highlighter.HighlightCellObject.transform.localPosition.x, (int)_highlighter.HighlightCellObject.transform.localPosition.z);
            Vector2Int nextPos = prevPos;
            if (ver < 0f)
            {
                // Negative vertical input clamps at row 0. If the current cell belongs to a placed
                // item, the move skips across that item's cells instead.
                int upPosY = prevPos.y - 1;
                if (upPosY < 0)
                {
                    upPosY = 0;
                }

                global::NORDEVEX.UI.GridPlacedItem placedItem = armoryGrid.FirstItemAtPosition(prevPos);
                if (placedItem != null)
                {
                    MoveToNextItem(ref nextPos, placedItem, ver, 0);
                }
                else
                {
                    nextPos = new Vector2Int(prevPos.x, upPosY);
                }
            }
            else if (ver > 0f)
            {
                int downPosY = prevPos.y + 1;
                // Positive vertical input beyond row gridSize.y-1 leaves the grid. The cursor is
                // hidden, the list buttons take focus with the current list type selected, and no
                // cell move happens.
                if (downPosY > gridSize.y - 1)
                {
                    Unhighlight();
                    isChangeTypeItemList = true;
                    _changeTypeItemList.UpdateSelectedButton<TypeItemList>(_armoryRoomManagementScreen.CurrentTypeItemList);
                    return;
                }
                
                global::NORDEVEX.UI.GridPlacedItem placedItem = armoryGrid.FirstItemAtPosition(prevPos);
                if (placedItem != null)
                {
                    MoveToNextItem(ref nextPos, placedItem, ver, 0);
                }
                else
                {
                    nextPos = new Vector2Int(prevPos.x, downPosY);
                }
            }
            
            // Guards against moving the cursor in the same frame that focus went to the list
            // buttons.
            if (nextPos != prevPos && !isChangeTypeItemList)
            {
                _highlighter.UpdateHighlightCell(nextPos);
            }
        }

        private void HandleHorizontalNavigation(int hor)
        {
            Vector2Int prevPos = new Vector2Int((int)_highlighter.HighlightCellObject.transform.localPosition.x, (int)_highlighter.HighlightCellObject.transform.localPosition.z);
            Vector2Int nextPos = prevPos;
            if (hor < 0f)
            {
                // Left movement clamps at column 0, so pressing left there changes nothing.
                int leftPosX = prevPos.x - 1;
                if (leftPosX < 0)
                {
                    leftPosX = 0;
                }
                
                global::NORDEVEX.UI.GridPlacedItem placedItem = armoryGrid.FirstItemAtPosition(prevPos);
                if (placedItem != null)
                {
                    MoveToNextItem(ref nextPos, placedItem, 0, hor);
                }
                else
                {
                    nextPos = new Vector2Int(leftPosX, prevPos.y);
                }
            }
            else if (hor > 0f)
            {
                int rightPosX = prevPos.x + 1;
                // Right movement wraps. With gridSize.x = 8, moving right from x = 7 goes to x =
                // 0.
                if (rightPosX > gridSize.x - 1)
                {
                    rightPosX = 0;
                }
                
                global::NORDEVEX.UI.GridPlacedItem placedItem = armoryGrid.FirstItemAtPosition(prevPos);
                if (placedItem != null)
                {
                    MoveToNextItem(ref nextPos, placedItem, 0, hor);
                }
                else
                {
                    nextPos = new Vector2Int(rightPosX, prevPos.y);
                }
            }

            if (nextPos != prevPos)
            {
                _highlighter.UpdateHighlightCell(nextPos);
            }
        }

        /// <summary>
        /// Steps from the current cell in the given direction until it leaves every cell of the
        /// placed item. It also sets the tooltip data when the item is an ArmoryPlaceItem. For
        /// example, on an item covering (2,3) and (3,3), moving right from (2,3) lands on (4,3).
        /// Leaving the grid resets x to 0 for horizontal moves, or y to 0 for vertical moves. Only
        /// this item's cells are skipped, so the landing cell may belong to another item.
        /// </summary>
        private void MoveToNextItem(ref Vector2Int nextPos, global::NORDEVEX.UI.GridPlacedItem placedItem, int ver, int hor)
        {
            var list = placedItem.ItemData.GetGridPositionList(placedItem.GridOrigin, placedItem.Direction);
            if (placedItem is ArmoryPlaceItem item)
            {
                _armoryRoomTooltipManager.CurrentItemData = item;
            }
            
            while (list.Contains(nextPos))
            {
                if (hor != 0)
                {
                    nextPos += new Vector2Int(hor, 0);
                    if (nextPos.x > gridSize.x - 1 || nextPos.x < 0)
                    {
                        nextPos = new Vector2Int(0, nextPos.y);
                        return;
                    }
                }
                else if (ver != 0)
                {
                    nextPos += new Vector2Int(0, ver);
                    if (nextPos.y > gridSize.y - 1 || nextPos.y < 0)
                    {
                        nextPos = new Vector2Int(nextPos.x, 0);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The page buttons are clicked through their onClick events. The cell is re-highlighted
        /// afterwards unless the list buttons hold focus.
        /// </summary>
        private void HandleSwitchPage()
        {
            if(UI.UIGetInputRewired.Instance.GetButtonDown("Switch Right"))
            {
                _page.BtnRight.onClick?.Invoke();
                if (!isChangeTypeItemList)
                {
                    _highlighter.OnHighlightCell();
                }
            }
            else if (UI.UIGetInputRewired.Instance.GetButtonDown("Switch Left"))
            {
                _page.BtnLeft.onClick?.Invoke();
                if (!isChangeTypeItemList)
                {
                    _highlighter.OnHighlightCell();
                }
            }
        }
        
        /// <summary>
        /// Only active while the list buttons have focus. Horizontal input clicks the other list
        /// type's button: positive goes from Lock to Unlock, negative from Unlock to Lock, and any
        /// other combination does nothing. Negative vertical input returns focus to the grid
        /// cursor, with the 0.2 s movement block.
        /// </summary>
        private void HandleSwitchItemList()
        {
            if (!isChangeTypeItemList)
            {
                return;
            }

            int hor = global::Utilities.GetNavigationVector().x;
            int ver = global::Utilities.GetNavigationVector().y;
            if (hor != 0)
            {
                if (hor > 0 && _armoryRoomManagementScreen.CurrentTypeItemList == TypeItemList.Lock)
                {
                    global::NORDEVEX.UI.UIButtonTypeItemList button = _changeTypeItemList.GetButton<TypeItemList>(TypeItemList.Unlock);
                    if (button != null)
                    {
                        button.ButtonTypeItemList.onClick?.Invoke();
                    }
                }
                else if (hor < 0 && _armoryRoomManagementScreen.CurrentTypeItemList == TypeItemList.Unlock)
                {
                    global::NORDEVEX.UI.UIButtonTypeItemList button = _changeTypeItemList.GetButton<TypeItemList>(TypeItemList.Lock);
                    if (button != null)
                    {
                        button.ButtonTypeItemList.onClick?.Invoke();
                    }
                }
            }

            if (ver < 0)
            {
                isHighlight = true;
                _highlighter.OnHighlightCell();
                isChangeTypeItemList = false;
                _changeTypeItemList.HideHoverAllButton();
                StartCoroutine(Delay());
            }
        }

        /// <summary>
        /// Disabling the component clears the cursor, so it starts unhighlighted when enabled
        /// again.
        /// </summary>
        private void OnDisable()
        {
            Unhighlight();
        }
    }
}
