/*
 * Lets a controller or keyboard move through the row of temporary item slots held in
 * IInventoryTemporary.TemporaryPositionData. While the inventory is open, each frame outside the
 * Similar region clears the selection. If a drag is in progress there, it also handles Confirm to
 * drop or Back to return the item. In the Similar region it picks a selection, moves left or right
 * between occupied slots, hands focus to the grid on up or down, opens the context menu, or starts
 * a drag. DelayPositionMove sets _isMoving for a short while, which throttles navigation and drag
 * input. Highlighting goes through the item's tooltip events and IInventoryTemporary's highlight
 * events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NORDEVEX;

namespace NORDEVEX.UI
{
    public class InventoryTemporaryMovement : MonoBehaviour, IInventoryTemporaryMovement
    {
        IInventoryManager _inventoryManager;
        IInventoryMovement _inventoryMovement;
        IInventoryTemporary _inventoryTemporary;
        ICursorManager _cursorManager;
        ITooltip _tooltip;
        IInventoryDragDropHandler _inventoryDragDropHandler;
        IInventoryHighlighter _inventoryHighlighter;
        InventoryGrid _inventoryGrid;

        /// <summary>
        /// The focused temporary item; highlight and unhighlight do nothing unless it carries
        /// UIInventoryTemporaryItem.
        /// </summary>
        GameObject _itemSelected;

        /// <summary>
        /// True while a DelayPositionMove wait runs; it blocks navigation steps and drag
        /// confirmation.
        /// </summary>
        bool _isMoving = false;
        /// <summary>
        /// While true, Update stops early outside the Similar region; HighlightItemSelected clears
        /// it.
        /// </summary>
        bool _openedContextMenu = false;
        /// <summary>
        /// Kept apart from _itemSelected because the selection is cleared once the region changes,
        /// while the drag continues.
        /// </summary>
        GameObject _itemDrag;
        bool _isDragging = false;

        public bool OpenContextMenu { get => this._openedContextMenu; set => _openedContextMenu = value; }
        public bool IsDragging { get => this._isDragging; }
        public GameObject ItemSelected { get => _itemSelected; set => _itemSelected = value; }

        void Start()
        {
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _tooltip = CoreLifetimeScope.SharedContainer.Resolve<ITooltip>();
            _inventoryDragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            _inventoryHighlighter = CoreLifetimeScope.SharedContainer.Resolve<IInventoryHighlighter>();
            // Supplies GridWidth and GridHeight for mapping between grid columns and temporary
            // slots.
            _inventoryGrid = FindObjectOfType<InventoryGrid>();

        }

        void Update()
        {
            // Nothing runs unless the inventory is Opened.
            if (this._inventoryManager.InventoryState != InventoryState.Opened) return;

            if (_inventoryMovement.CurrentRegion != Region.Similar)
            {
                if (_openedContextMenu) return;

                // Leaving the region hides the selected item's tooltip and drops the selection.
                if (_itemSelected != null)
                {
                    UnHighLightItem(_itemSelected);
                    _itemSelected = null;
                }

                if (_isDragging)
                {
                    // Drag input is ignored during a move delay or when no drag item is set.
                    if (_isMoving || _itemDrag == null) return;

                    // Ends the drag through StopDrag(false, true), sets IsMouseStartDrag and
                    // clears the local drag state.
                    if (UIGetInputRewired.Instance.GetButtonDown("Confirm") && _isDragging && _cursorManager.GameControlState != ControlState.None)
                    {
                        _itemDrag.GetComponent<UIInventoryTemporaryItem>().UIItemToolTip3D.StopDrag(false, true);
                        _inventoryMovement.IsMouseStartDrag = true;

                        _isDragging = false;
                        _itemDrag = null;
                    }

                    if (UIGetInputRewired.Instance.GetButtonDown("Back"))
                    {
                        PutBackToTemporary();
                    }
                }
                return;
            }

            // With no temporary weapon, focus goes back to the grid at the current highlight cell.
            if (!_inventoryTemporary.HaveTemporaryWeapon)
            {
                Vector2Int positionHighlight = _inventoryMovement.CurrentHighlightCellPosition;

                this._inventoryMovement.SetCurrentRegionInventory(positionHighlight);
                return;
            }

            // If nothing is selected, it takes the slot under the current grid column; if that
            // slot is empty, it takes the first occupied slot in list order.
            if (!_itemSelected && _inventoryTemporary.HaveTemporaryWeapon )
            {
                int indexByGridPosition = GetGridPositionToTemporaryIndexPosition();

                if (_inventoryTemporary.TemporaryPositionData[indexByGridPosition].item != null)
                {
                    SelectItem(_inventoryTemporary.TemporaryPositionData[indexByGridPosition].item);
                }
                else
                {
                    foreach (var list in _inventoryTemporary.TemporaryPositionData)
                    {
                        if (list.item != null)
                        {
                            SelectItem(list.item);
                            break;
                        }
                    }
                }
            }

            // Each non-zero step starts a TimeDelayMovement wait, so a held direction moves one
            // slot per delay, not one per frame.
            if (global::Utilities.GetNavigationVector() != Vector2Int.zero)
            {
                if (_isMoving) return;
                var directionMove = global::Utilities.GetNavigationVector();
                MoveTemporaryPositionByController(directionMove);

                StartCoroutine(DelayPositionMove(_inventoryMovement.TimeDelayMovement));
            }

            else
            {
                // Frames with no navigation input re-enable the grid cell.
                _inventoryTemporary.EnableGridCell();
            }

            // The context menu needs UsingKey to be false and a control state other than None.
            if (UIGetInputRewired.Instance.GetButtonDown("Open Menu Context") && !_inventoryMovement.UsingKey && _cursorManager.GameControlState != ControlState.None)
            {
                _openedContextMenu = true;

                _itemSelected.GetComponent<UIInventoryTemporaryItem>().LockContextMenu();
            }

            if (UIGetInputRewired.Instance.GetButtonDown("Drag") && _cursorManager.GameControlState != ControlState.None && !_isDragging)
            {
                if (_itemSelected == null) return;

                UIInventoryTemporaryItem temporaryItem = _itemSelected.GetComponent<UIInventoryTemporaryItem>();
                UIItemToolTip3D uIItemToolTip = temporaryItem.UIItemToolTip3D;


                // A drag starts only if the inventory has room for the item; otherwise the item
                // plays error feedback and nothing changes.
                var findInsertPosition = this._inventoryManager.FindInsertPosition(uIItemToolTip.InstancedItem.ItemData);
                if (findInsertPosition == null)
                {
                    temporaryItem.PlayErrorFeedback();
                    return;
                }

                _itemDrag = _itemSelected;
                uIItemToolTip.SetUpDrag();
                _inventoryMovement.IsMouseStartDrag = false;
                // Setting the region to None sends later frames into the drag branch at the top of
                // Update.
                _inventoryMovement.CurrentRegion = Region.None;

                _inventoryHighlighter.UnHighlightObject();
                
                _isDragging = true;
                _inventoryTemporary.LockHighlight = false;
                _inventoryTemporary.CreateGridCell(uIItemToolTip.InstancedItem);
                _inventoryTemporary.EmitDisableHighlight();
                _inventoryTemporary.DisableGridCell();
                // Blocks drag confirmation for 0.05 s after the drag begins.
                StartCoroutine(DelayPositionMove(0.05f));
            }
        }

        /// <summary>
        /// Requires _itemDrag to be set; it ends the drag and restores the selection to the item's
        /// own InventoryIndex slot.
        /// </summary>
        public void PutBackToTemporary()
        {
            UIInventoryTemporaryItem temporaryItem = _itemDrag.GetComponent<UIInventoryTemporaryItem>();
            temporaryItem.UIItemToolTip3D.StopDrag(true, true);
            _inventoryMovement.IsMouseStartDrag = true;

            _isDragging = false;
            _itemDrag = null;

            _inventoryMovement.IsDragging = false;

            MoveToIndex(temporaryItem.InventoryIndex, _inventoryTemporary.TemporaryPositionData);
        }

        /// <summary>
        /// Horizontal input wins over vertical, so a diagonal (1,1) only moves to the next item.
        /// </summary>
        void MoveTemporaryPositionByController(Vector2Int dir)
        {
            if (dir.x < 0)
            {
                MovePreviousIndex();
                return;
            }

            if (dir.x > 0)
            {
                MoveNextIndex();
                return;
            }

            if (dir.y > 0)
            {
                MoveUp();
                return;
            }

            if (dir.y < 0)
            {
                MoveDown();
            }
        }

        /// <summary>
        /// The index points into the full list, empty slots included.
        /// </summary>
        public void MoveToIndex(int index, List<PositionShop3DData> list)

        {
            _itemSelected = list[index].item;
            _inventoryTemporary.CurrentTemporaryPosition = index;
            HighLightItem(_itemSelected);
        }

        public void MoveNextIndex()
        {
            // Works on occupied slots only; with one or none, the current item is just highlighted
            // again to refresh its tooltip.
            List<PositionShop3DData> temporaryList = _inventoryTemporary.TemporaryPositionData.FindAll(x => x.item != null);
            if (temporaryList.Count <= 1) 
            {
                UnHighLightItem(_itemSelected);
                HighLightItem(_itemSelected);
                return;
            }            

            // -1 when the selection is not among the occupied slots, which leads to the
            // re-highlight at the end.
            int indexItemSelected = temporaryList.FindIndex(x => x.item == _itemSelected);

            if (indexItemSelected != -1)
            {
                UnHighLightItem(_itemSelected);

                int roundDetection = indexItemSelected;

                // Steps forward and wraps past the end to 0. Every entry is occupied, so the first
                // step breaks; for example, with 3 items and index 2, index 3 wraps to 0.
                while ((indexItemSelected = indexItemSelected + 1) != roundDetection)
                {
                    if (indexItemSelected >= temporaryList.Count)
                    {
                        indexItemSelected = 0;
                    }

                    if (temporaryList[indexItemSelected].item != null)
                    {
                        break;
                    }
                }

                if (indexItemSelected != roundDetection)
                {
                    _itemSelected = temporaryList[indexItemSelected].item;
                    // Stored as an index into the full list, not the filtered one.
                    this._inventoryTemporary.CurrentTemporaryPosition = GetCurrentTemporaryPosition();
                    HighLightItem(_itemSelected);
                }
                
                return;
            }

            UnHighLightItem(_itemSelected);
            HighLightItem(_itemSelected);
        }

        public void MovePreviousIndex()
        {
            List<PositionShop3DData> temporaryList = this._inventoryTemporary.TemporaryPositionData.FindAll(x => x.item != null);
            if(temporaryList.Count <= 1) 
            {
                UnHighLightItem(_itemSelected);
                HighLightItem(_itemSelected);
                return;
            }            

            int indexItemSelected = temporaryList.FindIndex(x => x.item == _itemSelected);

            if (indexItemSelected != -1)
            {
                UnHighLightItem(_itemSelected);

                int roundDetection = indexItemSelected;

                // Mirrors MoveNextIndex but wraps from -1 to the last entry; for example, with 3
                // items, index 0 goes to 2.
                while ((indexItemSelected = indexItemSelected - 1) != roundDetection)
                {
                    if (indexItemSelected < 0)
                    {
                        indexItemSelected = temporaryList.Count - 1;
                    }

                    if (temporaryList[indexItemSelected].item != null)
                    {
                        break;
                    }
                }

                if (indexItemSelected != roundDetection)
                {
                    _itemSelected = temporaryList[indexItemSelected].item;
                    this._inventoryTemporary.CurrentTemporaryPosition = GetCurrentTemporaryPosition();
                    HighLightItem(_itemSelected);
                }
                   
                return;
            }

            UnHighLightItem(_itemSelected);
            HighLightItem(_itemSelected);

        }

        /// <summary>
        /// Up sends grid focus to row 0 and MoveDown sends it to row GridHeight - 1; both clear the
        /// temporary highlight first.
        /// </summary>
        public void MoveUp()
        {
            this._inventoryTemporary.DisableGridCell();
            this._inventoryTemporary.LockHighlight = false;
            this._inventoryTemporary.EmitDisableHighlight();

            SetCellYPosition(0);
        }

        public void MoveDown()
        {
            this._inventoryTemporary.DisableGridCell();
            this._inventoryTemporary.LockHighlight = false;
            this._inventoryTemporary.EmitDisableHighlight();
            
            SetCellYPosition(_inventoryGrid.GridHeight - 1);
        }

        /// <summary>
        /// X comes from the current temporary slot and y from the argument. Focus passes to the
        /// grid, then the selection is dropped and its tooltip hidden.
        /// </summary>
        void SetCellYPosition(int yPosition)
        {
            Vector2Int position = GetCellHighlightPosition();

            position.y = yPosition;

            this._inventoryMovement.SetCurrentRegionInventory(position);

            if (_itemSelected)
            {
                UnHighLightItem(_itemSelected);

                // Resolved again if missing.
                if (_tooltip == null) _tooltip = CoreLifetimeScope.SharedContainer.Resolve<ITooltip>();

                _tooltip.Hide(false);
                _itemSelected = null;
            }
        }

        int GetCurrentTemporaryPosition()
        {
            // Returns -1 when no item is selected or the item is not in the list.
            return this._inventoryTemporary.TemporaryPositionData.FindIndex(x => x.item != null && x.item == _itemSelected);
        }

        int GetGridPositionToTemporaryIndexPosition()
        {
            Vector2Int positionHighlight = this._inventoryMovement.CurrentHighlightCellPosition;
            int widthGrid = this._inventoryGrid.GridWidth;
            int numTemporaryPositionMax = this._inventoryTemporary.TemporaryPositionData.Count;
            // Splits the grid width into equal integer bands, one per slot. For example, width 9
            // with 3 slots gives bands 0-2, 3-5 and 6-8; width 10 gives the same bands, and column
            // 9 falls to the last slot.
            int offsetPosition = Mathf.FloorToInt(widthGrid / numTemporaryPositionMax);

            int temporaryPosition = 0;
            for (int i = 0; i < numTemporaryPositionMax; i++)
            {
                if (positionHighlight.x >= i * offsetPosition && positionHighlight.x < (i + 1) * offsetPosition)
                {
                    temporaryPosition = i;
                    break;
                }
                else
                {
                    if (i == numTemporaryPositionMax - 1)
                    {
                        temporaryPosition = numTemporaryPositionMax - 1;
                    }
                }
            }

            return temporaryPosition;
        }

        /// <summary>
        /// Slot 0 maps to column 0, slot 1 to the middle column and slot 2 to the last column; any
        /// other slot maps to 0. For example, width 9 gives 0, 4 and 8.
        /// </summary>
        Vector2Int GetCellHighlightPosition()
        {
            Vector2Int highlightPosition = new Vector2Int(0, 0);

            switch (this._inventoryTemporary.CurrentTemporaryPosition)
            {
                case 0:
                    highlightPosition.x = 0;
                    break;
                case 1:
                    highlightPosition.x = _inventoryGrid.GridWidth / 2;
                    break;
                case 2:
                    highlightPosition.x = _inventoryGrid.GridWidth - 1;
                    break;
                default:
                    highlightPosition.x = 0;
                    break;
            }

            // With a single slot, the column is always the middle one.
            if (this._inventoryTemporary.TemporaryPositionData.Count == 1)
            {
                highlightPosition.x = Mathf.FloorToInt(_inventoryGrid.GridWidth / 2);
            }

            return highlightPosition;
        }

        public void DelayMove(float delayTime)
        {
            StartCoroutine(DelayPositionMove(delayTime));
        }

        /// <summary>
        /// Holds _isMoving true for delayTime seconds.
        /// </summary>
        IEnumerator DelayPositionMove(float delayTime)
        {
            _isMoving = true;
            yield return new WaitForSeconds(delayTime);
            _isMoving = false;
        }

        void SelectItem(GameObject itemSelected)
        {
            _itemSelected = itemSelected;

            this._inventoryTemporary.CurrentTemporaryPosition = GetCurrentTemporaryPosition();
            HighLightItem(_itemSelected);

            // A new delay starts only if none is already running.
            if (!_isMoving)
            {
                StartCoroutine(DelayPositionMove(_inventoryMovement.TimeDelayMovement));
            }
        }

        public void HighlightItemSelected()
        {
            // Clears the context menu flag every time, but re-highlights only for non-mouse input.
            _openedContextMenu = false;

            if (_itemSelected != null && !_inventoryMovement.IsMouse)
            {
                HighLightItem(_itemSelected);
            }

        }

        void HighLightItem(GameObject itemSelected)
        {
            UIInventoryTemporaryItem temporaryItem = itemSelected.GetComponent<UIInventoryTemporaryItem>();

            if (temporaryItem)
            {
                // Overwrites the stored position with the item's own InventoryIndex.
                _inventoryTemporary.CurrentTemporaryPosition = temporaryItem.InventoryIndex;
                temporaryItem.EmitOnInternalShowTooltip();
              
                // LockHighlight is lowered before the disable and enable pair and raised
                // afterwards, so it stays locked once the item is highlighted.
                _inventoryTemporary.LockHighlight = false;
                _inventoryTemporary.EmitDisableHighlight();
                _inventoryTemporary.EmitEnableHighlight();
                _inventoryTemporary.LockHighlight = true;
            }
        }

        void UnHighLightItem(GameObject itemSelected)
        {
            // Only hides the tooltip; LockHighlight is left as it is.
            UIInventoryTemporaryItem temporaryItem = itemSelected.GetComponent<UIInventoryTemporaryItem>();

            if (temporaryItem)
            {
                temporaryItem.EmitOnInternalHideTooltip();
            }
        }

    }
}
