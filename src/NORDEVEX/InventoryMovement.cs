/*
 * Moves a highlighted cell around an inventory grid with a controller and switches the highlight
 * between screen regions: grid, chest, roll button, next-level button, temporary area and stat
 * panel. Each Update first scales a repeat delay from how long navigation input has been held. It
 * then switches between mouse and controller setup, and returns early while dragging or in
 * blocking inventory states. After that it handles the region-switch buttons and grid steps. Steps
 * are rate-limited by isMoving, which DelayMoveCell holds true for the current delay. Services are
 * resolved in Start, so per-frame logic needs Start to have run first.
 */
using System.Collections;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class InventoryMovement : MonoBehaviour, IInventoryMovement
    {
        [SerializeField] private UIInventoryManagementScreen uIInventoryManagementScreen;
        [SerializeField] private InventoryGrid inventoryGrid;
        [SerializeField] private UIDescriptionStatManager _descriptionStatManager;

        /// <summary>
        /// True by default. HandleInventoryMovement sets it false when a controller starts a drag,
        /// and DelaySetValue or SetupMouse set it true again. PlacementGhosting reads it through
        /// IInventoryMovement to choose between mouse and controller ghost placement.
        /// </summary>
        private bool isMouseStartDrag = true;
        [SerializeField] private float timeDelayMovementNormal;
        [SerializeField] private float timeDelayHoldMovement;
        /// <summary>
        /// A negative value means not set yet; the TimeDelayMovement getter swaps in the normal
        /// delay, and Update overwrites this every frame anyway.
        /// </summary>
        private float timeDelayMovement = -1;
        /// <summary>
        /// Seconds of held navigation over which the repeat delay is interpolated from normal to
        /// hold; startTime counts up to it.
        /// </summary>
        [SerializeField] private float holdTimeline;
        private float startTime;
        
        private Region currentRegion;
        private SwitchDirection dir;
        /// <summary>
        /// Mirrors the highlighted row. It is set to GridHeight - 1 when entering the chest from
        /// the grid or roll, and to 0 when leaving roll upward.
        /// </summary>
        private int positionYCurrent;
        private bool isHaveHighlightCellObject;
        private bool isMoving;
        private bool isDragging;
        private bool usingKey;

        private Vector2Int _highlightCellPosition;
        
        private IInventoryManager _inventoryManager;
        private IInventoryHighlighter highlighter;
        private ICursorManager cursorManager;
        private IInventoryTemporary _inventoryTemporary;
        private IInventoryTemporaryMovement _inventoryTemporaryMovement;
        private IInventoryDragDropHandler _dragDropHandler;

        public bool IsMouse
        {
            get => isMouse;
        }
        
        /// <summary>
        /// Records which input mode was last set up, so SetupMouse and SetupController each run
        /// once per mode change rather than every frame.
        /// </summary>
        private bool isMouse;
        public Region CurrentRegion { get => currentRegion; set => currentRegion = value; }
        
        
        private UIShopItem3D _currentUIShopItem3D;
        public UIShopItem3D CurrentUIShopItem3D { get => _currentUIShopItem3D; set => _currentUIShopItem3D = value; }
        
        public Vector2Int GridSize { get => new Vector2Int(inventoryGrid.GridHeight,inventoryGrid.GridWidth); }
        public SwitchDirection Direction => dir;
        public bool IsHaveHighlightCellObject { get => isHaveHighlightCellObject; set => isHaveHighlightCellObject = value; }
        public bool IsMouseStartDrag { get => isMouseStartDrag; set => isMouseStartDrag = value; }
        public bool IsDragging { get => isDragging; set => isDragging = value; }
        public bool UsingKey { get => usingKey; set => usingKey = value; }
        public int PositionYCurrent { get => positionYCurrent; set => positionYCurrent = value; }
        /// <summary>
        /// Lazily fills the delay so callers outside Update, such as HandleException passing it to
        /// the temporary area, never get the -1 marker.
        /// </summary>
        public float TimeDelayMovement
        {
            get
            {
                if (timeDelayMovement < 0)
                {
                    timeDelayMovement = timeDelayMovementNormal;
                }
                return timeDelayMovement;
            }
        } 

        public Vector2Int CurrentHighlightCellPosition => _highlightCellPosition;

        public event System.Action<bool> eventShopHighlightWithMouse;
        public event System.Action<bool> eventSetupHighlight;
        public event System.Action eventStartDrag;
        public event System.Action eventCheckEventCombine;
        public event System.Action eventHideTooltip;
        public event System.Action eventOnController;
        /// <summary>
        /// Resolution goes through the shared container, so that container must be built before
        /// this Start runs. The screen's null-highlight event is wired to
        /// SetNullHighlightCellObject, so the screen can force the highlight to be rebuilt.
        /// </summary>
        private void Start()
        {
            _dragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            _dragDropHandler.OnDragEnd += OnDragEnd;
            uIInventoryManagementScreen.eventSetNullHightlightCellObject += SetNullHighlightCellObject;
            
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            highlighter = CoreLifetimeScope.SharedContainer.Resolve<IInventoryHighlighter>();
            cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _inventoryTemporaryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporaryMovement>();
        }

        private void OnDestroy()
        {
            if (_dragDropHandler != null)
                _dragDropHandler.OnDragEnd -= OnDragEnd;
        }

        private void Update()
        {
            //Delay Move
            if (global::Utilities.GetNavigationVector() != Vector2Int.zero)
            {
                if (startTime < holdTimeline)
                {
                    float normalizeTime = startTime / holdTimeline;
                    timeDelayMovement = Mathf.Lerp(timeDelayMovementNormal, timeDelayHoldMovement, normalizeTime);
              
                    startTime += Time.deltaTime;
                }
                else
                {
                    timeDelayMovement = timeDelayHoldMovement;
                }
            }
            else
            {
                startTime = 0f;
                timeDelayMovement = timeDelayMovementNormal;
            }
            
            
            // While the stat panel has input focus, even mode switching is skipped.
            if (currentRegion == Region.StatPanel && _descriptionStatManager.Entered)
            {
                return;
            }

            // A mode change waits until no drag is in progress. Switching to controller resets the
            // region to Inventory, except for the 3D shop item region.
            if (cursorManager.GameControlState != ControlState.Mouse && !isDragging && isMouse)
            {
                if(currentRegion != Region.ShopItem3D)
                    currentRegion = Region.Inventory;
                SetupController();
                isMouse = false;
            }
            
            if(cursorManager.GameControlState == ControlState.Mouse && !isDragging && !isMouse)
            {
                SetupMouse();
                isMouse = true;
            }
            
            if (isDragging)
            {
                return;
            }
            
            // These states own the input, so no navigation happens here.
            if (_inventoryManager.InventoryState == InventoryState.OnInventory || 
                _inventoryManager.InventoryState == InventoryState.PlaceItemAfterEffect)
            {
                return;
            }

            // The first navigation press in controller mode with no highlight places the highlight
            // at the cell under the current mouse position. It consumes that frame, so the press
            // does not also step.
            if (!isHaveHighlightCellObject && cursorManager.GameControlState != ControlState.Mouse
                                           && global::Utilities.GetNavigationVector() != Vector2Int.zero)
            {
                CreateHighlightCell(Input.mousePosition);
                return;
            }

            if (!isHaveHighlightCellObject)
            {
                return;
            }
            

            // Switch Left walks NextLevel to grid centre, grid or temporary to chest, and chest to
            // roll, the last only if roll is active. With width 6 and height 4 the centre is
            // (3,2).
            if (UIGetInputRewired.Instance.GetButtonDown("Switch Left"))
            {
                dir = SwitchDirection.Left;
                switch (currentRegion)
                {
                    case Region.NextLevel:
                        SetCurrentRegionInventory(new Vector2Int(inventoryGrid.GridWidth / 2, inventoryGrid.GridHeight / 2));
                        break;
                    case Region.Inventory:
                        highlighter.UnHighlightObject();
                        positionYCurrent = inventoryGrid.GridHeight - 1;
                        currentRegion = Region.Chest;
                        break;
                    case Region.Temporary:
                        highlighter.UnHighlightObject();
                        positionYCurrent = inventoryGrid.GridHeight - 1;
                        currentRegion = Region.Chest;
                        break;
                    case Region.Chest:
                        if(!_inventoryManager.IsRollActive)
                            break;
                        _inventoryManager.HighlightBtnRoll(true);
                        currentRegion = Region.Roll;
                        break;
                    default:
                        break;
                }
            }
            else if (UIGetInputRewired.Instance.GetButtonDown("Switch Right"))
            {
                dir = SwitchDirection.Right;
                switch (currentRegion)
                {
                    case Region.Chest:
                        SetCurrentRegionInventory(new Vector2Int(inventoryGrid.GridWidth / 2, inventoryGrid.GridHeight / 2));
                        break;
                    case Region.Inventory:
                        highlighter.UnHighlightObject();
                        _inventoryManager.HighlightBtnNextLevel(true);
                        currentRegion = Region.NextLevel;
                        break;
                    case Region.Temporary:
                        highlighter.UnHighlightObject();
                        _inventoryManager.HighlightBtnNextLevel(true);
                        currentRegion = Region.NextLevel;
                        break;
                    case Region.Roll:
                        positionYCurrent = inventoryGrid.GridHeight - 1;
                        currentRegion = Region.Chest;
                        _inventoryManager.HighlightBtnRoll(false);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Direction reports None on frames without a switch press.
                dir = SwitchDirection.None;
            }

            // Grid steps only apply in the Inventory region. DelayMoveCell sets isMoving before
            // its first yield, so further steps wait until the delay elapses.
            if (global::Utilities.GetNavigationVector() != Vector2Int.zero && currentRegion == Region.Inventory)
            {
                if(isMoving)
                    return;

                var vectorDir = global::Utilities.GetNavigationVector();
                MoveCellByController(vectorDir);
                StartCoroutine(DelayMoveCell(timeDelayMovement));
            }
            
            
            // On a frame that just stepped, isMoving is already true, so InventoryNormal returns
            // at once; combine-mode Select is still checked.
            if(_inventoryManager.InventoryState == InventoryState.Normal)
                InventoryNormal();

            if (_inventoryManager.InventoryState == InventoryState.CombineWeapon)
            {
                CheckButtonDownInventoryCombine();
            }
        }
        /// <summary>
        /// Unhighlights the cell, then computes the neighbour in the input direction; a neighbour
        /// off the grid goes to HandleException. If the current cell holds an item, the step skips
        /// over the rest of that item's footprint. For example, with an item on (1,1) and (2,1),
        /// highlight at (1,1) and input (1,0), the candidate (2,1) is inside the footprint, so it
        /// becomes (3,1). The resulting position and row are stored and highlighted even when
        /// HandleException moved the focus to another region.
        /// </summary>
        private void MoveCellByController(Vector2Int dir)
        {
            int dirX = dir.x;
            int dirY = dir.y;
            
            highlighter.UnHighlightObject();
            var nextPos = _highlightCellPosition + dir;
            if (nextPos.x < 0 || nextPos.x >= inventoryGrid.GridWidth || nextPos.y < 0 || nextPos.y >= inventoryGrid.GridHeight)
            {
                HandleException(ref nextPos);
            }
            else
            {
                var item = inventoryGrid.FirstItemAtPosition(_highlightCellPosition);
                if (item != null)
                {
                    var itemPositionList = item.ItemData.GetGridPositionList(item.GridOrigin, item.Direction);
                    // Keeps stepping along the same axis until the position leaves the item's
                    // footprint; a position that ends outside the grid goes to HandleException.
                    while (itemPositionList.Contains(nextPos))
                    {
                        // With diagonal input only the x axis is advanced through the footprint.
                        if (dirX != 0)
                        {
                            nextPos += new Vector2Int(dirX, 0);
                        }
                        else if (dirY != 0)
                        {
                            nextPos += new Vector2Int(0, dirY);
                        }
                    }
                    if (nextPos.x < 0 || nextPos.x >= inventoryGrid.GridWidth || nextPos.y < 0 || nextPos.y >= inventoryGrid.GridHeight)
                    {
                        HandleException(ref nextPos);
                    }
                }
            }
            _highlightCellPosition = nextPos;
            positionYCurrent = _highlightCellPosition.y;
            highlighter.UpdateHighlightCell(_highlightCellPosition);
        }

        /// <summary>
        /// Resolves a step off the grid edge by wrapping or by leaving the grid. In CombineWeapon
        /// state every edge wraps; for example, width 5 and (5,2) become (0,2). Otherwise the x
        /// edges hand focus to NextLevel or Chest. The y edges wrap unless a temporary weapon
        /// exists, in which case focus moves to the Temporary region. The x exits and the y wraps
        /// return straight away, so later checks are skipped.
        /// </summary>
        private void HandleException(ref Vector2Int nextPos)
        {
            if (nextPos.x >= inventoryGrid.GridWidth)
            {
                if (_inventoryManager.InventoryState == InventoryState.CombineWeapon)
                {
                    nextPos.x = 0;
                }
                else
                {
                    _inventoryManager.HighlightBtnNextLevel(true);
                    currentRegion = Region.NextLevel;
                    return;
                }
            }
            if (nextPos.y >= inventoryGrid.GridHeight)
            {
                if (!_inventoryTemporary.HaveTemporaryWeapon || _inventoryManager.InventoryState == InventoryState.CombineWeapon)
                {
                    nextPos.y = 0;
                    return;
                }
                currentRegion = Region.Temporary;
                // The temporary area's own movement is held back by one repeat delay, and its
                // highlight is locked on until something releases it.
                _inventoryTemporaryMovement.DelayMove(TimeDelayMovement);
                _inventoryTemporary.EnableGridCell();
                _inventoryTemporary.LockHighlight = true;
                _inventoryTemporary.EmitEnableHighlight();
            }
            if (nextPos.x < 0)
            {
                if (_inventoryManager.InventoryState == InventoryState.CombineWeapon)
                {
                    nextPos.x = inventoryGrid.GridWidth - 1;
                }
                else
                {
                    currentRegion = Region.Chest;
                    return;
                }
            }
            if (nextPos.y < 0)
            {
                if (!_inventoryTemporary.HaveTemporaryWeapon || _inventoryManager.InventoryState == InventoryState.CombineWeapon)
                {
                    nextPos.y = inventoryGrid.GridHeight - 1;
                    return;
                }
                currentRegion = Region.Temporary;
                _inventoryTemporaryMovement.DelayMove(TimeDelayMovement);
                _inventoryTemporary.EnableGridCell();
                _inventoryTemporary.LockHighlight = true;
                _inventoryTemporary.EmitEnableHighlight();
            }
        }

        /// <summary>
        /// Runs only in Normal state and only between step delays. The Stat Panel button can jump
        /// from any region except StatPanel and ShopItem3D; it clears that region's own highlight
        /// first, then selects stat 0.
        /// </summary>
        private void InventoryNormal()
        {
            if (isMoving)
                return;

            if (UIGetInputRewired.Instance.GetButtonDown("Stat Panel"))
            {
                if(currentRegion == Region.StatPanel || currentRegion == Region.ShopItem3D)
                    return;
                
                switch (currentRegion)
                {
                    case Region.Inventory:
                        highlighter.UnHighlightObject();
                        break;
                    case Region.Temporary:
                        _inventoryTemporary.LockHighlight = false;
                        _inventoryTemporary.EmitDisableHighlight();
                        break;
                    case Region.Roll:
                        _inventoryManager.HighlightBtnRoll(false);
                        break;
                    case Region.NextLevel :
                        _inventoryManager.HighlightBtnNextLevel(false);
                        break;
                    default :
                        break;
                }
                currentRegion = Region.StatPanel;
                _descriptionStatManager.UpdateCurrentStat(0);
                _descriptionStatManager.IsMoveStatPanel = true;
                return;
            }
            
            // Chest, Temporary, StatPanel and ShopItem3D get no per-frame handling here.
            switch (currentRegion)
            {
                case Region.Inventory :
                    HandleInventoryMovement();
                    break ;
                case Region.NextLevel :
                    HandleNextFloorMovement();
                    break;
                case Region.Roll :
                    HandleRollMovement();
                    break;
                default :
                    break ;
            }
        }
        
        /// <summary>
        /// From the next-level button, only leftward input leaves it, landing on cell (GridWidth -
        /// 1, 0).
        /// </summary>
        private void HandleNextFloorMovement()
        {
            var vectorDir = global::Utilities.GetNavigationVector();
            
            if (vectorDir == Vector2Int.zero)
                return;
            if (vectorDir.x < 0)
            {
                SetCurrentRegionInventory(new Vector2Int(inventoryGrid.GridWidth - 1, 0));
                StartCoroutine(DelayMoveCell(timeDelayMovement));
                return;
            }
        }

        /// <summary>
        /// Upward input returns to the chest at row 0, and rightward input enters the grid at
        /// (0,0). Both checks run on the same call, so diagonal input can trigger both.
        /// </summary>
        private void HandleRollMovement()
        {
            var vectorDir = global::Utilities.GetNavigationVector();

            if (vectorDir == Vector2Int.zero)
                return;

            if (vectorDir.y > 0)
            {
                _inventoryManager.HighlightBtnRoll(false);
                positionYCurrent = 0;
                currentRegion = Region.Chest;
                StartCoroutine(DelayMoveCell(timeDelayMovement));
            }
            if (vectorDir.x > 0)
            {
                SetCurrentRegionInventory(new Vector2Int(0, 0));
                StartCoroutine(DelayMoveCell(timeDelayMovement));
                return;
            }
        }

        /// <summary>
        /// The Drag button starts a drag only in controller mode while the temporary area is not
        /// dragging. It marks the drag as controller-started so DelaySetValue restores the
        /// highlight afterwards.
        /// </summary>
        private void HandleInventoryMovement()
        {
            if (UIGetInputRewired.Instance.GetButtonDown("Drag"))
            {
                if (cursorManager.GameControlState != ControlState.Mouse 
                    && !_inventoryTemporaryMovement.IsDragging)
                {
                    IsMouseStartDrag = false;
                    eventStartDrag?.Invoke();
                }
            }

            // GetButtonDown is true for a single frame, so the else branch clears usingKey on the
            // next frame; usingKey is only true on the frame the context menu opens.
            if (UIGetInputRewired.Instance.GetButtonDown("Open Menu Context")
                && !usingKey && cursorManager.GameControlState != ControlState.Mouse)
            {
                highlighter.ActiveContextMenu(true);
                usingKey = true;
            }
            else
            {
                usingKey = false;
            }

            if (UIGetInputRewired.Instance.GetButtonDown("Back"))
            {
                // Back closes only the tooltip, and only when no context menu is open.
                if (cursorManager.GameControlState != ControlState.Mouse
                    && !uIInventoryManagementScreen.IsShowingContextMenu 
                    && uIInventoryManagementScreen.IsShowingTooltip)
                {
                    eventHideTooltip?.Invoke();
                }
            }
        }

        private void CheckButtonDownInventoryCombine()
        {
            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                eventCheckEventCombine?.Invoke();
            }
        }

        /// <summary>
        /// isMoving is set before the first yield, so it is true as soon as StartCoroutine returns.
        /// The delay is fixed at the value passed in when the coroutine starts.
        /// </summary>
        private IEnumerator DelayMoveCell(float timeDelay)
        {
            isMoving = true;
            yield return new WaitForSeconds(timeDelay);
            isMoving = false;
        }

        /// <summary>
        /// isDragging is cleared now and again after a tiny wait. The wait puts the highlight
        /// restore for a controller-started drag on a later frame.
        /// </summary>
        private void OnDragEnd()
        {
            isDragging = false;
            
            StartCoroutine(DelaySetValue());
        }

        private IEnumerator DelaySetValue()
        {
            yield return new WaitForSeconds(0.0001f);
            isDragging = false;
            if (!isMouseStartDrag)
            {
                isMouseStartDrag = true;
                highlighter.OnHighlightCell();
            }
        }

        /// <summary>
        /// Seeds the highlight from the cell under a screen position and marks the highlight as
        /// present. Only when that cell is (0,0) does it also start a move delay.
        /// </summary>
        private void CreateHighlightCell(Vector2 ScreenPosition)
        {
            Vector2Int highlightCellPosition = _inventoryManager.ScreenPositionToInventoryPosition(ScreenPosition);
            _highlightCellPosition = highlightCellPosition;
            highlighter.UpdateHighlightCell(highlightCellPosition);
            isHaveHighlightCellObject = true;

            if (highlightCellPosition == Vector2Int.zero)
            {
                StartCoroutine(DelayMoveCell(timeDelayMovement));
            }
        }

        /// <summary>
        /// Clears any controller highlight and tells listeners that mouse mode is active. Outside
        /// the 3D shop item region, it also releases the temporary area's highlight lock and leaves
        /// the stat panel if focus is there.
        /// </summary>
        private void SetupMouse()
        {
            SetNullHighlightCellObject();
            eventShopHighlightWithMouse?.Invoke(true);
            eventSetupHighlight?.Invoke(true);
            isMouseStartDrag = true;
            
            if (CurrentRegion != Region.ShopItem3D)
            {
                _inventoryTemporary.LockHighlight = false;
                _inventoryTemporary.EmitDisableHighlight();
                
                if (_descriptionStatManager.IsMoveStatPanel)
                {
                    _descriptionStatManager.OutStatPanel();
                }
            }
        }

        /// <summary>
        /// No highlight is created here; Update creates one on the first navigation press.
        /// </summary>
        private void SetupController()
        {
            eventShopHighlightWithMouse?.Invoke(false);
            eventSetupHighlight?.Invoke(false);
            eventOnController?.Invoke();
        }

        /// <summary>
        /// Also invoked through the screen's event. When a temporary weapon exists and the 3D shop
        /// item has focus, nothing changes. Otherwise the highlight flag is cleared, so the next
        /// controller navigation recreates it, and the region falls back to Inventory unless it is
        /// ShopItem3D.
        /// </summary>
        public void SetNullHighlightCellObject()
        {
            if(_inventoryTemporary.HaveTemporaryWeapon && currentRegion == Region.ShopItem3D)
                return;
            
            isHaveHighlightCellObject = false;
            highlighter.UnHighlightObject();
            
            if(currentRegion != Region.ShopItem3D)
                currentRegion = Region.Inventory;
            
        }

        /// <summary>
        /// Releases the previous region's button or stat-panel focus, then moves the highlight to a
        /// cell. Positions outside the grid go through HandleException and may end in another
        /// region; the cell is only highlighted if the region ends as Inventory. It always starts a
        /// move delay, which blocks grid steps and InventoryNormal until it elapses.
        /// </summary>
        public void SetCurrentRegionInventory(Vector2Int position)
        {
            if (currentRegion == Region.NextLevel)
            {
                _inventoryManager.HighlightBtnNextLevel(false);
            }
            else if (currentRegion == Region.Roll)
            {
                _inventoryManager.HighlightBtnRoll(false);
            }
            else if (currentRegion == Region.StatPanel)
            {
                _descriptionStatManager.OutStatPanel();
            }
            highlighter.UnHighlightObject();
            if (position.x < 0 || position.x >= inventoryGrid.GridWidth || position.y < 0 ||
                position.y >= inventoryGrid.GridHeight)
            {
                HandleException(ref position);
            }
            else
            {
                currentRegion = Region.Inventory;
            }

            _highlightCellPosition = position;
            positionYCurrent = _highlightCellPosition.y;
            if(currentRegion == Region.Inventory)
                highlighter.UpdateHighlightCell(position);

            StartCoroutine(DelayMoveCell(timeDelayMovement));
        }
    }
}
