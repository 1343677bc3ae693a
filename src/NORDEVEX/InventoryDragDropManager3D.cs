/*
 * Moves a picked-up inventory item in 3D above a grid and decides on release where it lands. The
 * item either follows the mouse or steps cell by cell under directional input. StartedDragging
 * records the grid, item, direction and grab offsets. Update then rotates the item, raycasts the
 * cursor and calls MoveItem each frame, and ends the drag on Confirm or Back through StopDrag and
 * StoppedDragging. In stepped mode the current origin lives in _controllerCurrentGridOrigin and is
 * clamped by CheckTargetPosition; stepping off the low-z edge moves the item into the temporary
 * inventory. On release the item is placed in a grid, bought, moved to a temporary slot or put
 * back at its old origin.
 */
using System.Collections;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Relies on the inherited _draggingGrid, _draggingItem, _direction, _mouseGridPositionOffset
    /// and _controllerCurrentGridOrigin, which StartedDragging fills; StoppedDragging clears the
    /// grid and item, and a non-null _draggingItem is what keeps Update active.
    /// </summary>
    public class InventoryDragDropManager3D : InventoryDragDropManager
    {
        /// <summary>
        /// Local Y given to every drag target, in both mouse and stepped modes.
        /// </summary>
        [SerializeField]
        private float itemDragHeight = 1f;
        /// <summary>
        /// Used only on the mouse path, multiplied by unscaled delta time to give the per-frame
        /// lerp factor. For example, 60 × 0.016 s ≈ 0.96, so the item nearly reaches the cursor
        /// each frame; a factor of 1 or more snaps.
        /// </summary>
        [SerializeField]
        private float translationSmoothSpeed = 60f;
        /// <summary>
        /// Multiplied by unscaled delta time for the per-frame rotation lerp toward the current
        /// direction's angle, in both modes, when smoothing is enabled.
        /// </summary>
        [SerializeField]
        private float rotationSmoothSpeed = 60f;
        /// <summary>
        /// When false, Move writes position and rotation directly and ignores both smoothing speeds
        /// and the easing factor.
        /// </summary>
        [SerializeField]
        private bool enableSmoothing;
        [SerializeField]
        private Transform transformItemLayer;

        [SerializeField] 
        private float timeDelayMovmentController;
        /// <summary>
        /// Grab point relative to the item's local position, plus the start direction's rotation
        /// offset. DragMouse subtracts it from the live cursor, so the item keeps its grab point;
        /// while the direction is unchanged the two rotation offsets cancel.
        /// </summary>
        private Vector3 _mouseDragLocalOffset;

        private IInventoryMovement _inventoryMovement;
        private ICursorManager _cursorManager;
        private ICursorSetterManager _cursorSetterManager;
        private NORDEVEX.UI.IInventoryTooltipManager _tooltipManager;
        private UI.IInventoryTemporary _inventoryTemporary;
        private IInventoryManager _inventoryManager;
        private NORDEVEX.UI.IInventoryTemporaryMovement _inventoryTemporaryMovement;
        private IInventoryHighlighter _inventoryHighlighter;
        
        private NORDEVEX.UI.UIItemToolTip3D _itemToolTip3D;

        /// <summary>
        /// Set when a stepped drag begins, so the first MoveItem calls ease the item to its start
        /// cell; navigation is blocked until that ease finishes.
        /// </summary>
        private bool startDrag;

        /// <summary>
        /// True while a single navigation step is being eased; further navigation input is ignored
        /// until MoveItem resets it.
        /// </summary>
        private bool isMoving;

        /// <summary>
        /// Seconds elapsed in the current ease. Divided by the movement delay it gives the lerp
        /// factor, and it is reset to 0 when the ease completes.
        /// </summary>
        private float startTime;
        /// <summary>
        /// Set by DelayTime for half a second after error feedback, so pressing against a full
        /// temporary inventory does not repeat the feedback every frame.
        /// </summary>
        private bool _delayTime;

        /// <summary>
        /// Resolves each service field from the shared container. The drag methods use these fields
        /// without null checks, so Start must have run first.
        /// </summary>
        private void Start()
        {
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.UI.IInventoryTooltipManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<UI.IInventoryTemporary>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _inventoryTemporaryMovement = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.UI.IInventoryTemporaryMovement>();
            _inventoryHighlighter = CoreLifetimeScope.SharedContainer.Resolve<IInventoryHighlighter>();
            _cursorSetterManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>();
        }

        public override void StartedDragging(UI.InventoryGrid inventoryGrid, UI.GridPlacedItem placedItem, NORDEVEX.UI.UIItemToolTip3D itemToolTip3D = null)
        {
            Vector3 worldMousePosition;
            // When the raycast misses nothing is changed, so the drag does not start and Update
            // stays idle.
            bool casted = inventoryGrid.RaycastScreenPointToWorldPoint(Input.mousePosition, out worldMousePosition);
            if (casted == false)
            {
                Debug.Log("Can't initiate drag - casting failed");
                return;
            }

            _inventoryTemporary.CanHighlightTemporaryPosition = true;

            _draggingGrid = inventoryGrid;
            _draggingItem = placedItem;
            // The working direction starts from the placed item's direction and changes with
            // rotation input; StoppedDragging places the item with this working value.
            _direction = placedItem.Direction;

            _itemToolTip3D = itemToolTip3D;

            // [Scene Grid Space (absolute)] Mouse position
            Vector3 localMousePosition = inventoryGrid.ItemContainerTransform.InverseTransformPoint(worldMousePosition);

            // [Grid Space (cell count)] Store mouse relative position to grid origin
            Vector2Int mouseGridPositionOffset = new Vector2Int(Mathf.FloorToInt(localMousePosition.x), Mathf.FloorToInt(localMousePosition.z)) - placedItem.GridOrigin;
            
            // [Scene Grid Space (absolute] Mouse click position relative to the Item that is being dragged
            Vector3 mouseDragLocalOffset = localMousePosition - placedItem.LocalPosition;

            // [Scene Grid Space (absolute)] Need to do rotational offset correction to drag and drop position to match grid origin position
            Vector2 rotOffset = (Vector2)placedItem.ItemData.GetRotationOffset(_direction) * _draggingGrid.CellSize;
            // Adding the start direction's offset here lets DragMouse's own rotation offset cancel
            // it while the item is not rotated.
            mouseDragLocalOffset += new Vector3(rotOffset.x, 0, rotOffset.y);

            // Stepped drag: the item's origin becomes the tracked cell, game controls stay locked
            // for the drag, and startDrag makes MoveItem ease the item in.
            if (!_inventoryMovement.IsMouseStartDrag)
            {
                _controllerCurrentGridOrigin = placedItem.GridOrigin;
                
                _cursorManager.LockGameControlState(true);
                
                startDrag = true;
            }

            // Example: mouse at local (3.7, 0, 5.2) over an item with origin (2, 4) gives an
            // offset of (1, 1). CheckTargetInventoryGrid later subtracts it, so a release over
            // cell (6, 2) yields origin (5, 1).
            _mouseGridPositionOffset = mouseGridPositionOffset;
            
            _mouseDragLocalOffset = mouseDragLocalOffset;
            
            inventoryGrid.UnlockGrid(placedItem);

            EmitOnDragStart(Input.mousePosition);
            // Set after the drag-start event fires; Update's Confirm check requires it.
            _inventoryMovement.IsDragging = true;
        }

        /// <summary>
        /// Ends a drag and settles the item. The item is removed from the source grid, or destroyed
        /// if that grid does not hold it, before any placement test. purchased reports a buy, and
        /// destroyTemp tells the caller to discard its temporary copy.
        /// </summary>
        public override void StoppedDragging(UI.InventoryGrid sourceInventoryGrid, UI.GridPlacedItem placedItem, bool revert, out bool purchased, out bool destroyTemp, bool isInsideGrid = true, bool isTempItem = false)
        {
            _inventoryTemporary.CanHighlightTemporaryPosition = false;
            purchased = false;
            destroyTemp = false;

            // Clearing the item stops Update's per-frame work from the next frame on.
            _draggingGrid = null;

            _draggingItem = null;

            _itemToolTip3D = null;
            // Determine target inventory grid
            
            UI.InventoryGrid targetInventoryGrid = null;
            // The first managed grid on which the item's stored origin is valid wins. When none
            // match it stays null, and the null makes the mouse-in-grid check fail.
            foreach (UI.InventoryGrid iGrid in managedInventoryGrids)
            {
                if (iGrid.IsValidGridPosition(placedItem.GridOrigin))
                {
                    targetInventoryGrid = iGrid;
                    break;
                }
            }

            if (sourceInventoryGrid.ContainsItem(placedItem))
            {
                sourceInventoryGrid.RemoveItem(placedItem);
            }
            else
            {
                // Destroy the placed object if the source inventory grid didn't find it stored - this could mean the item was just purchased
                placedItem.DestroySelf();
            }

            // Read before any placement; PlaceItem receives this instance, not the GridPlacedItem
            // that was just removed or destroyed.
            InstancedItem heldInstancedItem = placedItem.InstancedItem;

            bool placed = false;
            Vector2Int realGridPosition;

            // Stepped mode: placement is tested at the tracked origin, always in the source grid.
            if (!_inventoryMovement.IsMouseStartDrag)
            {
                if (CheckTargetInventoryGrid(sourceInventoryGrid,placedItem,_controllerCurrentGridOrigin,revert))
                {
                    sourceInventoryGrid.PlaceItem(heldInstancedItem, _controllerCurrentGridOrigin, _direction, false);
                    placed = true;

                    _inventoryMovement.SetCurrentRegionInventory(_controllerCurrentGridOrigin);

                    if (!isInsideGrid)
                    {
                        // When isInsideGrid is false, the caller is told through destroyTemp to
                        // drop its temporary copy.
                        destroyTemp = true;
                    }
                }
                
            }
            else if (!isInsideGrid)
            {
                // Mouse drop of an item from outside the grid: it can only land in the source
                // grid, and landing counts as a purchase.
                targetInventoryGrid = sourceInventoryGrid;

                // Temporary items are bought without a price check. Other items must also pass
                // CheckCanPurchaseItem, which short-circuiting evaluates only after the cell test
                // succeeds.
                if (isTempItem && CheckTargetInventoryGrid(targetInventoryGrid, placedItem, revert, out realGridPosition)) // isTemp
                {
                    targetInventoryGrid.PlaceItem(heldInstancedItem, realGridPosition, _direction, false);
                    
                    purchased = true;
                    
                    placed = true;

                    _inventoryManager.ProcessEquipWeapon(targetInventoryGrid.IsPlayerInventory());
                }
                else if (!isTempItem && CheckTargetInventoryGrid(targetInventoryGrid, placedItem, revert, out realGridPosition) && 
                         _inventoryManager.CheckCanPurchaseItem(placedItem.InstancedItem, true)) // is Grid
                {
                    targetInventoryGrid.PlaceItem(heldInstancedItem, realGridPosition, _direction, false);
                    
                    purchased = true;
                    
                    placed = true;

                    _inventoryManager.ProcessEquipWeapon(targetInventoryGrid.IsPlayerInventory());
                }
            }
            else if (CheckTargetInventoryGrid(targetInventoryGrid, placedItem, revert, out realGridPosition))
            {
                // Ordinary mouse drop: the item lands in the grid that matched its stored origin,
                // at the cell under the cursor.
                targetInventoryGrid.PlaceItem(heldInstancedItem, realGridPosition, _direction, false);
                
                placed = true;
            }

            // Reached when nothing was placed. A revert always lands here, since both
            // CheckTargetInventoryGrid overloads return false when revert is set.
            if (!placed || revert)
            {
                // World position of the item's grandchild object, used to test whether the drop is
                // in range of a temporary inventory slot.
                Vector3 itemObject = placedItem.transform.GetChild(0).GetChild(0).position;
                
                int hiIndex = -1;
                // Stays true unless a temporary slot was used; true means the item goes back to
                // its old place.
                bool hasIndex = true;

                // A slot is used only on a non-revert drop that is in range, while a position is
                // empty and the index is not -1.
                if (!revert && _inventoryTemporary.CheckInRangeInventoryTemporary(heldInstancedItem, itemObject, out hiIndex, out bool sameSetup) && _inventoryTemporary.HaveEmptyPosition  &&  hiIndex != -1) // isTemp
                {
                    if (!isInsideGrid)  
                    {
                        // From outside the grid, a temporary item with a different setup is
                        // recreated at the slot and its old copy is flagged for destruction. With
                        // the same setup nothing is created, but the slot still counts as used.
                        if (isTempItem && !sameSetup) // istemp
                        {
                            Vector3 scale3D = placedItem.transform.GetChild(0).GetChild(0).GetChild(0).transform.lossyScale;
                            _inventoryTemporary.CreateItemAtTemporaryPosition(heldInstancedItem, hiIndex, scale3D);
                            
                            destroyTemp = true;
                        }
                    }
                    else if (isInsideGrid)
                    {
                        // From inside the grid the item is always recreated at the slot, at the
                        // current lossy scale of its model.
                        Vector3 scale3D = placedItem.transform.GetChild(0).GetChild(0).GetChild(0).transform.lossyScale;
                        _inventoryTemporary.CreateItemAtTemporaryPosition(heldInstancedItem, hiIndex,scale3D);
                    }
                    
                    hasIndex = false;
                }
                
                // Both operands are plain bools, so | acts like ||. Grid items are put back at
                // their stored origin and direction; temporary items in stepped mode have the
                // region set to the current column with y = -1.
                if (revert | hasIndex) // isTemp
                {     
                    if (!isTempItem) // is not tempItem
                    {
                        sourceInventoryGrid.PlaceItem(heldInstancedItem, placedItem.GridOrigin, placedItem.Direction, false);
                    }
                    else if (!_inventoryMovement.IsMouseStartDrag) 
                    {
                        _inventoryMovement.SetCurrentRegionInventory(new Vector2Int(_controllerCurrentGridOrigin.x, -1));
                    }
                }
                else if (!_inventoryMovement.IsMouseStartDrag)
                {   
                    // Stepped mode after a move to a temporary slot: the region follows the
                    // tracked origin.
                    _inventoryMovement.SetCurrentRegionInventory(_controllerCurrentGridOrigin);
                }
               
            }
            else if (targetInventoryGrid != null)
            {
                // The target grid is refreshed only after a successful placement; the source grid
                // is refreshed in every case.
                targetInventoryGrid.EmitGridUpdated();
            }
            
            sourceInventoryGrid.EmitGridUpdated();

            EmitOnDragEnd();
            
            _cursorSetterManager.SetCursor(CursorState.Normal);
                    
            // Game controls are unlocked on every path through this method.
            _cursorManager.LockGameControlState(false);
        }

        /// <summary>
        /// Converts the cursor to a grid cell and subtracts the grab offset from StartedDragging to
        /// get the item origin. It then checks bounds and placeability for the current direction.
        /// The out origin is the computed cell even when the result is false, and (0, 0) for a null
        /// grid; revert forces false.
        /// </summary>
        public override bool CheckTargetInventoryGrid(UI.InventoryGrid targetInventoryGrid, UI.GridPlacedItem placedItem, bool revert, out Vector2Int placedObjectOrigin, bool isInsideGrid = true)
        {
            if (targetInventoryGrid == null)
            {
                // Could not determine target inventory grid
                placedObjectOrigin = Vector2Int.zero;
                return false;
            }

            // [World Space (absolute)] Place item based on item origin point
            Vector3 mousePosition = Input.mousePosition;
            Vector3 worldMouseDragPosition;
            targetInventoryGrid.RaycastScreenPointToWorldPoint(mousePosition, out worldMouseDragPosition);

            // [Scene Grid Space (absolute)]
            Vector3 localMousePosition = targetInventoryGrid.ItemContainerTransform.InverseTransformPoint(worldMouseDragPosition);


            // [Grid Space (cell count)] Item placement sits on top of cursor
            Vector2Int realGridPosition = new Vector2Int(Mathf.FloorToInt(localMousePosition.x), Mathf.FloorToInt(localMousePosition.z)) - _mouseGridPositionOffset;

            if (!targetInventoryGrid.IsValidGridPosition(realGridPosition) || !targetInventoryGrid.IsItemPlaceable(placedItem.ItemData, realGridPosition, _direction) || revert)
            {
                // Could not determine target inventory grid or the item cannot be placed in the grid
                placedObjectOrigin = realGridPosition;
                return false;
            }
            placedObjectOrigin = realGridPosition;
            return true;
        }

        /// <summary>
        /// Same test for a known origin, used in stepped mode where the origin comes from
        /// _controllerCurrentGridOrigin rather than the cursor.
        /// </summary>
        public override bool CheckTargetInventoryGrid(UI.InventoryGrid targetInventoryGrid, UI.GridPlacedItem placedItem, Vector2Int placedObjectOrigin, bool revert)
        {
            if (targetInventoryGrid == null)
            {
                // Could not determine target inventory grid
                return false;
            }


            if (!targetInventoryGrid.IsValidGridPosition(placedObjectOrigin) || !targetInventoryGrid.IsItemPlaceable(placedItem.ItemData, placedObjectOrigin, _direction) || revert)
            {
                // Could not determine target inventory grid or the item cannot be placed in the grid
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Runs only while an item is held. Rotation is applied before moving, so the same frame's
        /// move uses the new direction. A failed raycast skips the rest of the frame, including
        /// Confirm and Back.
        /// </summary>
        protected override void Update()
        {
            if (_draggingItem == null)
            {
                return;
            }

            if (Input.GetMouseButtonDown(1) || NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("Rotate"))
            {
                // Rotate dragged item
                _direction = InventoryItemData.GetNextDir(_direction);
            }

            // [World Space (absolute)] Place item based on Item origin point
            if (!_draggingGrid.RaycastScreenPointToWorldPoint(Input.mousePosition, out Vector3 worldMousePosition))
            {
                return;
            }

            MoveItem(worldMousePosition,_inventoryMovement.IsMouseStartDrag);

            // Confirm drops only in stepped mode, and not while a temporary item is being dragged.
            if (NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("Confirm") &&
                !_inventoryMovement.IsMouseStartDrag && _inventoryMovement.IsDragging && !_inventoryTemporaryMovement.IsDragging)
            {
                StopDrag(false);
            }
            
            if (NORDEVEX.UI.UIGetInputRewired.Instance.GetButtonDown("Back") &&  !_inventoryTemporaryMovement.IsDragging) // not temp drag
            {
                // With a 3D tooltip attached, cancelling goes through the tooltip's own StopDrag
                // with revert set; otherwise this manager reverts directly.
                if (_itemToolTip3D)
                {
                    _itemToolTip3D.StopDrag(true);
                }
                else
                {
                    StopDrag(true);
                }

            } 
        }
        
        /// <summary>
        /// Uses the held item's own grid as the source and treats the drop as inside the grid.
        /// </summary>
        public override void StopDrag(bool revert = false) 
        {
            StoppedDragging(_draggingItem.InventoryGrid, _draggingItem, revert, 
                out bool purchased, out bool destroyTemp, true);
            
            _tooltipManager.LockTooltip(_draggingItem, false);
        }
        
        /// <summary>
        /// Waits one frame before unlocking the highlight, keeping it locked through the frame in
        /// which the item leaves the grid. It then moves the region and the temporary-movement
        /// selection to the new slot.
        /// </summary>
        IEnumerator DelaySetHighlightPosToNextFrame(Vector2Int pos, int index)
        {
            yield return null;
            _inventoryHighlighter.LockHighlight(false);
            _inventoryMovement.SetCurrentRegionInventory(pos);
            _inventoryTemporaryMovement.MoveToIndex(index, _inventoryTemporary.TemporaryPositionData);
        }

        /// <summary>
        /// Mouse mode hands off to DragMouse. Stepped mode targets the tracked origin plus the
        /// rotation offset at drag height, clamps it, and takes at most one navigation step at a
        /// time.
        /// </summary>
        private void MoveItem(Vector3 worldPoint, bool isMouseStart)
        {
            if (isMouseStart)
            {
                DragMouse(worldPoint);
                return;
            }
            
            Vector2 rotOffset = (Vector2)_draggingItem.ItemData.GetRotationOffset(_direction) * _draggingGrid.CellSize;

            // Vector2Int widens to Vector2 here. For example, origin (2, 3) with rotation offset
            // (1, 0) targets local (3, height, 3).
            Vector2 xzOffset = _controllerCurrentGridOrigin + rotOffset;
            Vector3 targetPos = new Vector3(xzOffset.x, itemDragHeight, xzOffset.y);

            // A target outside the range is pulled back to the edge; CheckTargetPosition also
            // rebuilds the tracked origin from the clamped point.
            if (!CheckTargetPosition(targetPos, rotOffset, out Vector3 newTargetPos, out int side)) // If an item moves outside the grid.
            {
                targetPos = newTargetPos;
            }

            // Navigation is ignored while a step or the initial ease is still running, so a held
            // direction moves one cell per ease.
            if (Utilities.GetNavigationVector() != Vector2Int.zero && !isMoving && !startDrag)
            {
                isMoving = true;
                Vector2Int dir = Utilities.GetNavigationVector();
                targetPos += new Vector3(dir.x, 0, dir.y);
                if (CheckTargetPosition(targetPos, rotOffset, out Vector3 newPos, out side))
                {
                    // A step is committed to the tracked origin only when the stepped target stays
                    // in range.
                    _controllerCurrentGridOrigin += dir;
                }
                else
                {
                    // The step is undone; side is -1 only when the step went below the minimum z
                    // edge.
                    targetPos -= new Vector3(dir.x, 0, dir.y);
                    
                    if (side == -1)
                    {
                        
                        if (!_inventoryTemporaryMovement.IsDragging)
                        {
                            // Stepping off that edge with a free temporary slot throws the item
                            // into the temporary inventory. Its cell and item are created at the
                            // end of the list, the item leaves the grid, the drag state is
                            // cleared, and the drag ends here without StoppedDragging.
                            if (_inventoryTemporary.HaveEmptyPosition)
                
                            {
                                // Create GridCell
                                Vector3 scale3D = _draggingItem.transform.GetChild(0).GetChild(0).GetChild(0).transform.lossyScale;
                                _inventoryTemporary.CreateGridCell(_draggingItem.InstancedItem);
                        
                                // Create Temporary Item at the end of list
                                int hiIndex = _inventoryTemporary.CreateItemAtTemporaryPosition(_draggingItem.InstancedItem, -1,scale3D);
                        
                                // Highlight items in a temporary inventory grid
                                StartCoroutine(_inventoryTemporary.FlickerHighlight(1));
                                
                                // Delete an item originally located on the grid. 
                                _draggingGrid.RemoveItem(_draggingItem);
                                _draggingGrid.EmitGridUpdated();
                                _tooltipManager.LockTooltip(_draggingItem, false);
                                _draggingGrid = null;
                                _draggingItem = null;
                                
                                // Enter temporary throw mode when an item is dragged in the occupied state of the grid area.
                                _inventoryHighlighter.LockHighlight(true);
                                // Passes the origin one step past the edge, the position just
                                // stepped toward.
                                StartCoroutine(DelaySetHighlightPosToNextFrame(_controllerCurrentGridOrigin + dir, hiIndex));
                                
                                EmitOnDragEnd();
                                
                                _cursorManager.LockGameControlState(false);
                        
                                return;
                            }

                            // With no free slot, error feedback plays at most once per half
                            // second, gated by DelayTime.
                            if (_delayTime)
                            {
                                return;
                            }
                            _inventoryTemporary.PlayItemErrorFeedback();
                            StartCoroutine(_inventoryTemporary.FlickerHighlight(2));
                            StartCoroutine(DelayTime(0.5f));
                        }
                        else
                        {
                            // While a temporary item is being dragged, stepping off the edge
                            // commits the step and calls PutBackToTemporary.
                            _controllerCurrentGridOrigin += dir;
                            
                            _inventoryTemporaryMovement.PutBackToTemporary();
                            return;
                        }
                    }
                    
                    
                }
            }

            
            if (isMoving || startDrag)
            {
                // startTime / TimeDelayMovement is the lerp factor. With a 0.2 s delay and 0.016 s
                // frames the factors run 0, 0.08, 0.16 and so on for about 13 frames. A final
                // frame then moves with factor 1 and clears both flags.
                if (startTime < _inventoryMovement.TimeDelayMovement)
                {
                    float targetTime = startTime / _inventoryMovement.TimeDelayMovement;
                
                    Move(targetPos, targetTime);

                    startTime += Time.deltaTime;
                }
                else
                {
                    Move(targetPos, 1);

                    startTime = 0;
                    
                    isMoving = false;
                    startDrag = false;
                }
            }
            else
            {
                // Position item at mouse
                Move(targetPos, 1);
            }
        }
       
        /// <summary>
        /// Applies the target to the item's local position and the direction's angle to its Y
        /// rotation. time is the position lerp factor, which Vector3.Lerp clamps to 0..1; rotation
        /// always uses rotationSmoothSpeed instead.
        /// </summary>
        private void Move(Vector3 targetLocalPoint, float time)
        {
            if (_draggingItem == null)
                return;
            
            // Position dragging item above the root snap point of the grid
            
            float itemRotation = _draggingItem.ItemData.GetRotationAngle(_direction);

            Transform itemTransform = _draggingItem.transform;
            if (!enableSmoothing)
            {
                itemTransform.localPosition = targetLocalPoint;
                itemTransform.localRotation = Quaternion.Euler(0, itemRotation, 0);
                return;
            }

            itemTransform.localPosition = Vector3.Lerp(itemTransform.localPosition, targetLocalPoint, time);

            // Rotate dragging item based on current item rotation
            itemTransform.localRotation = Quaternion.Lerp(itemTransform.localRotation, Quaternion.Euler(0, itemRotation, 0), Time.unscaledDeltaTime * rotationSmoothSpeed);
        }
        
        /// <summary>
        /// Tests a target against the rotated item's range from GetPositionMinObject and
        /// GetPositionMaxObject. Outside it, each axis is clamped separately, side becomes -1 only
        /// for z below the minimum, and _controllerCurrentGridOrigin is rebuilt by flooring the
        /// clamped point minus the rotation offset. Example: Down, a 2×1 item and an 8×6 grid give
        /// range (0,0)–(6,5), so z = -1 clamps to 0 with side -1.
        /// </summary>
        private bool CheckTargetPosition(Vector3 targetPos, Vector2 rotationOffset, out Vector3 newTargetPos, out int side)
        {
            side = 0;
            // Check if the item will fit in the grid
            Vector2Int max = GetPositionMaxObject(_draggingItem, _draggingGrid);
            Vector2Int min = GetPositionMinObject(_draggingItem); 
            newTargetPos = targetPos;
            if (newTargetPos.x <= max.x && newTargetPos.x >= min.x && newTargetPos.z <= max.y && newTargetPos.z >= min.y)
            {
                return true;
            }

            // Determine where item needs to be
            if (newTargetPos.x > max.x)
            {
                newTargetPos.x = max.x;
            }
            if (newTargetPos.x < min.x)
            {
                newTargetPos.x = min.x;
            }

            if (newTargetPos.z > max.y)
            {
                newTargetPos.z = max.y;
            }

            if (newTargetPos.z < min.y)
            {
                newTargetPos.z = min.y;
                side = -1;
            }
            Vector2 cPos = new Vector2(newTargetPos.x, newTargetPos.z);
            _controllerCurrentGridOrigin = (cPos - rotationOffset).ToFlooredVector2Int();
            return false;
        }

        /// <summary>
        /// Target = cursor minus grab offset plus the current rotation offset and drag height. For
        /// example, moving the cursor 2 cells right moves the item 2 cells right while the
        /// direction is unchanged.
        /// </summary>
        private void DragMouse(Vector3 worldPoint)
        {
            // mouseworld (x,z), up (y)

            // [Scene Grid Space (absolute)] Mouse position
            Vector3 localMousePosition = _draggingGrid.ItemContainerTransform.InverseTransformPoint(worldPoint);

            // Round y
            _draggingGrid.ConvertLocalPosition(new Vector3(localMousePosition.x, localMousePosition.z, 0));
            
            
            
            Vector3 targetLocalPoint = localMousePosition - _mouseDragLocalOffset;

            // [Scene Grid Space (absolute)] Need to do rotational offset correction to drag and drop position to match grid origin position
            Vector2 rotOffset = (Vector2)_draggingItem.ItemData.GetRotationOffset(_direction) * _draggingGrid.CellSize;
            targetLocalPoint += new Vector3(rotOffset.x, itemDragHeight, rotOffset.y);

           
            // The lerp factor uses unscaled frame time, so follow speed does not depend on
            // Time.timeScale.
            Move(targetLocalPoint, Time.unscaledDeltaTime * translationSmoothSpeed);
        }
        /// <summary>
        /// Holds _delayTime true for the given seconds of scaled time, since WaitForSeconds uses
        /// scaled time.
        /// </summary>
        IEnumerator DelayTime(float delay)
        {
            _delayTime = true;
            yield return new WaitForSeconds(delay);
            _delayTime = false;
        }
        IEnumerator DelayMove(float timeDelay)
        {
            isMoving = true;
            yield return new WaitForSeconds(timeDelay);
            isMoving = false;
        }
        /// <summary>
        /// Lower bound of the target point for each direction; directions not listed fall back to
        /// (0, 0).
        /// </summary>
        Vector2Int GetPositionMinObject(UI.GridPlacedItem item)
        {
            int width = item.ItemData.width;
            int height = item.ItemData.height;
            switch (_direction)
            {
                default:
                    return Vector2Int.zero;
                case Dir.Down:
                    return Vector2Int.zero;
                case Dir.Left:
                    return new Vector2Int(0, width);
                case Dir.Up:
                    return new Vector2Int(width, height);
                case Dir.Right:
                    return new Vector2Int(height, 0);
            }
        }

        /// <summary>
        /// Upper bound for each direction, in the same rotated-offset space as the target point.
        /// For Down the item must fit inside the grid: a 2×1 item in an 8×6 grid gives (6, 5).
        /// Directions not listed return (0, 0).
        /// </summary>
        private Vector2Int GetPositionMaxObject(UI.GridPlacedItem item, UI.InventoryGrid grid)
        {
            int width = item.ItemData.width;
            int height = item.ItemData.height;
            int gridW = grid.GridWidth;
            int gridH = grid.GridHeight;
            switch (_direction)
            {
                default:
                    return Vector2Int.zero;
                case Dir.Down: // < |
                    return new Vector2Int(gridW - width, gridH - height);
                case Dir.Left: // V <-
                    return new Vector2Int(gridW - height, gridH);
                case Dir.Up: // -> ^
                    return new Vector2Int(gridW, gridH);
                case Dir.Right: // ^ |
                    return new Vector2Int(gridW, gridH - width);
            }
        }
    }
}
