/*
 * Keeps a row of temporary item slots in front of the character's 3D inventory chest, where items
 * can be held outside the grid. Awake resolves services from the shared container, wipes any
 * serialized slots and builds one slot transform per allowed position, spaced along the inventory
 * grid width. SetPosition and MovePosition then line the row up with the background and centre it
 * for the item being dragged. While in gameplay control, Update raycasts the mouse onto the ground
 * plane and switches the footprint highlight cells on when the cursor is in front of the chest.
 * Items enter free slots through CreateItemAtTemporaryPosition and leave through RemoveItem
 * (optionally sold). _temporaryPositionData and _slotUIList are the shared state every method
 * edits, and cell views must leave _slotUIList before their GameObjects are cleared.
 */
using System;
using VContainer;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NORDEVEX.UI;
using DG.Tweening;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Implements IInventoryTemporary as a scene component; the slot transforms it creates are
    /// children of its own transform.
    /// </summary>
    public class InventoryTemporaryPosition : MonoBehaviour, IInventoryTemporary
    {
        /// <summary>
        /// Its position anchors the slot row, and the lossyScale of its first child is read as the
        /// size of one grid cell.
        /// </summary>
        [SerializeField]
        protected Transform backgroundContainerTransform;
        [SerializeField]
        protected GameObject placedItemPrefab;
        /// <summary>
        /// Instantiated once per slot under this transform; item views and highlight cells are then
        /// parented to these slot objects.
        /// </summary>
        [SerializeField]
        private GameObject _temporaryPositionPrefab;
        [SerializeField]
        private UIInventoryTemporaryItem _itemPrefab;

        /// <summary>
        /// One entry per slot: the slot transform, its local position, and the held item
        /// GameObject, which is null when the slot is free. Entries are rebuilt and written back by
        /// index whenever a slot changes.
        /// </summary>
        [SerializeField]
        private List<PositionShop3DData> _temporaryPositionData;
        public List<PositionShop3DData> TemporaryPositionData
        {
            get { return _temporaryPositionData; }
        }

        /// <summary>
        /// Awake sets this to -1 before the first real count is assigned, so that assignment always
        /// differs and fires OnChangeNumberTemporaryPosition.
        /// </summary>
        [SerializeField]
        private int _numberPosition = 1;
        /// <summary>
        /// Measured in grid cells. SetPosition multiplies it by the cell depth to offset the row in
        /// z, and item GridOrigin values use it as their y. With -3 and a cell depth of 0.5 the row
        /// sits 1.5 units lower in z than the background.
        /// </summary>
        [SerializeField]
        private int distanceFromInventory = -3;
        public int DistanceFromInventory { get => distanceFromInventory; }
        /// <summary>
        /// Footprint cells built by CreateGridCell. EnableGridCell and DisableGridCell walk this
        /// list, so views are removed from it (RemoveSlotViews, RemoveItem, ClearAllPosition)
        /// whenever their slot's children are cleared.
        /// </summary>
        private List<GridSlotView3D> _slotUIList = new();
        private IShopItem3DProvider _shopItem3DProvider;
        private IInventoryTooltipManager _inventoryTooltipManager;
        private IGameStateProvider _gameStateProvider;
        private ICursorManager _cursorManager;
        private IInventoryMovement _inventoryMovement;
        private IInventoryManager _inventoryManager;
        private ICharacterActor _characterActor;
        private ISoundPlayer _soundPlayer;
        private IUnlockStatusProvider _unlockStatusProvider;

        [SerializeField]
        private DynamicChestController _dynamicChestController;
        [SerializeField]
        private Vector2 minMaxAxisZ;
        [Header("Position Highlight")]
        [SerializeField]
        private GameObject cell3dPrefab;
        /// <summary>
        /// True only after EnableGridCell highlighted at least one cell; DisableGridCell clears it.
        /// </summary>
        private bool _isEnableGridCell;
        private bool _canEnableGridCellTemporaryPosition;
        public bool LockHighlight { get => _isLockHighlight; set => _isLockHighlight = value; }
        private bool _isLockHighlight;
        /// <summary>
        /// Tracks the hover highlight on _currentHoverTempItem so the Emit methods do not repeat a
        /// state; LockHighlight freezes it in either state.
        /// </summary>
        private bool _isHighlight;

        public Dir Dir { get => _dir; }
        private Dir _dir;
        public Vector2Int GridOrigin { get => _gridOrigin; }
        private Vector2Int _gridOrigin;
        public InstancedItem InstancedItem { get => _instancedItem; }
        private InstancedItem _instancedItem;
        private GridPlacedItem _gridPlaceItem;
        /// <summary>
        /// The setter takes the GridPlacedItem from the given object and picks Up when height is at
        /// least width, otherwise Left. For example width 2 and height 3 gives Up, and width 3 and
        /// height 1 gives Left. It also copies the grid origin and wraps the item data as a
        /// Base-rarity InstancedItem.
        /// </summary>
        public GameObject CurrentGridPlaceItem
        {
            get => _gridPlaceItem.gameObject;
            set
            {
                _gridPlaceItem = value.GetComponent<GridPlacedItem>();
                if (_gridPlaceItem.ItemData.height >= _gridPlaceItem.ItemData.width)
                {
                    _dir = Dir.Up;
                }
                else
                {
                    _dir = Dir.Left;
                }
                _gridOrigin = _gridPlaceItem.GridOrigin;
                _instancedItem = new InstancedItem(_gridPlaceItem.ItemData, ItemRarity.Base);
            }
        }

        /// <summary>
        /// Camera.main is looked up on every access.
        /// </summary>
        private Camera ViewCamera => Camera.main;

        [Header("Setup Position Size")]
        [SerializeField]
        private float _lenghtThreshold;
        [SerializeField]
        private float _widthThreshold;
        public GameObject GridPlaceItemPrefab { get => placedItemPrefab; }

        private UIInventoryTemporaryItem _currentHoverTempItem;
        private Vector3 _gridCellSize;
        /// <summary>
        /// The event fires before the field is stored, so handlers see the new count in the
        /// argument and the old one in NumberPosition. Because of this, CalculateSizeEachPosition's
        /// same-count check never short-circuits a change that comes through here.
        /// </summary>
        public int NumberPosition
        {
            get => _numberPosition;
            set
            {
                if (_numberPosition != value)
                {
                    OnChangeNumberTemporaryPosition?.Invoke(value);
                    _numberPosition = value;
                }
            }
        }
        public Vector3 GridCellSize { get => _gridCellSize; }

        private bool _isShowing;
        /// <summary>
        /// Setting true has no effect while the game config disables temporary positions, because
        /// the getter ANDs both flags.
        /// </summary>
        public bool CanHighlightTemporaryPosition
        {
            get => _canEnableGridCellTemporaryPosition && UseInventoryTemporaryPosition;
            set => _canEnableGridCellTemporaryPosition = value;
        }
        /// <summary>
        /// Resolved lazily because this can be read before Awake has run.
        /// </summary>
        public bool UseInventoryTemporaryPosition
        {
            get
            {
                if (_gameStateProvider == null)
                {
                    _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
                }
                return _gameStateProvider.GameConfig.useInventoryTemporaryPosition;
            }
        }

        [Header("Setup Weapon Temporary Dissolve")]
        [SerializeField]
        private float weaponDissolveDuration = 1f;
        [SerializeField]
        private float timeWaitBeforeTransitionScene = 1.5f;
        public float TimeWaitBeforeTransitionScene { get => timeWaitBeforeTransitionScene; }
        #region  Check position
        /// <summary>
        /// Horizontal ground plane at y 0 that the mouse ray is intersected with.
        /// </summary>
        private Plane _raycastPlane = new Plane(Vector3.up, Vector3.zero);
        /// <summary>
        /// False when the list is empty, even if the config enables the feature.
        /// </summary>
        public bool HaveEmptyPosition => _temporaryPositionData.Any(data => data.item == null) && UseInventoryTemporaryPosition;

        public bool HaveTemporaryWeapon => _temporaryPositionData.Any(data => data.item != null);
        /// <summary>
        /// True only when at least two slots are occupied, so a single held item does not count.
        /// </summary>
        public bool HaveOtherTemporaryWeapon()
        {
            if (TemporaryPositionData.FindAll(x => x.item != null).Count > 1)
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// The getter latches _isShowing to true whenever the tooltip is locked, and it stays true
        /// after unlocking until the setter clears it.
        /// </summary>
        public bool IsShowingTooltip
        {
            get
            {
                if (_inventoryTooltipManager == null)
                {
                    _inventoryTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
                }
                if (_inventoryTooltipManager.IsLockTooltip)
                {
                    _isShowing = true;
                }
                return _isShowing;
            }
            set
            {
                _isShowing = value;
            }
        }
        public InventoryItemData ItemData { get; set; }
        /// <summary>
        /// The getter returns 0 both for slot 0 and when nothing is hovered. The setter ignores
        /// out-of-range indexes and leaves the hover target null when the chosen slot is empty.
        /// </summary>
        public int CurrentTemporaryPosition
        {
            get => _currentHoverTempItem?.InventoryIndex ?? 0;
            set
            {
                if (value >= 0 && value < TemporaryPositionData.Count)
                {
                    _currentHoverTempItem =
                        TemporaryPositionData[value].item?.GetComponent<UIInventoryTemporaryItem>();
                }
            }
        }

        /// <summary>
        /// Awake subscribes CalculatePosition, so each count change rebuilds the slot row.
        /// </summary>
        public event Action<int> OnChangeNumberTemporaryPosition;


        #region  EVENT
        /// <summary>
        /// The order matters. Services are resolved first, serialized entries are emptied, and then
        /// CalculateSizeEachPosition(-1, true) takes its value &lt;= 0 path, clearing every child
        /// and both lists. UpdateNumberOfPositions then assigns the real count, which fires the
        /// event and builds the slots. At that point _gridCellSize is still zero unless SetPosition
        /// or CreateGridCell has already read it, so slots built here start at local x 0.
        /// </summary>
        private void Awake()
        {
            if (_gameStateProvider == null)
            {
                _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            }
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            ClearAllPosition();
            _numberPosition = -1;
            OnChangeNumberTemporaryPosition += CalculatePosition;
            CalculateSizeEachPosition(NumberPosition, true);
            UpdateNumberOfPositions();
        }
        /// <summary>
        /// Config count plus one when the feature is unlocked; for example a config count of 1 with
        /// the feature unlocked gives 2 slots.
        /// </summary>
        private void UpdateNumberOfPositions()
        {
            NumberPosition = _gameStateProvider.GameConfig.numberTemporaryPosition + (_unlockStatusProvider.IsFeatureUnlocked(FeatureID.TemporaryPosition) ? 1 : 0);
        }

        /// <summary>
        /// Highlights are only managed in gameplay control. Cells that are on are switched off as
        /// soon as the cursor leaves the area in front of the chest.
        /// </summary>
        private void Update()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }
            if (_isEnableGridCell && !IsUnderChest())
            {
                DisableGridCell();
                return;
            }
            CheckHighlight();
        }
        /// <summary>
        /// In front of the chest, cells turn on when highlighting is allowed or when any slot
        /// already holds an item. Elsewhere DisableGridCell is called, which itself does nothing
        /// while cells are off.
        /// </summary>
        private void CheckHighlight()
        {
            if (IsUnderChest())
            {
                if (!_isEnableGridCell && CanHighlightTemporaryPosition)
                {
                    EnableGridCell();
                }
                else if (!_isEnableGridCell && HaveTemporaryWeapon)
                {
                    EnableGridCell();
                }
                return;
            }
            if (_isEnableGridCell || (!_isEnableGridCell && !CanHighlightTemporaryPosition))
            {
                DisableGridCell();
            }
        }
        #endregion

        #region  POSITION
        /// <summary>
        /// Compares the ground-plane hit with the chest's front face at center.z minus extents.z.
        /// For example center z 2 and extents z 1.5 put the front at 0.5, so a hit at z 0.2 returns
        /// true. When the ray misses the plane the point is the origin, so the result then depends
        /// only on whether 0 lies before the front.
        /// </summary>
        private bool IsUnderChest()
        {
            var point = RaycastScreenPointToWorldPoint(Input.mousePosition);
            Bounds boundChest = _dynamicChestController.CurrentBounds;
            Vector3 boundCenter = boundChest.center;
            float chestHalfDepth = boundChest.extents.z;
            float chestFrontZ = boundCenter.z - chestHalfDepth;
            return point.z < chestFrontZ;
        }
        /// <summary>
        /// Plane.Raycast fails for a ray parallel to the plane or pointing away from it, and
        /// Vector3.zero is returned in that case.
        /// </summary>
        private Vector3 RaycastScreenPointToWorldPoint(Vector3 screenPt)
        {
            Ray screenRay = ViewCamera.ScreenPointToRay(screenPt);

            float rayDistance;
            if (_raycastPlane.Raycast(screenRay, out rayDistance))
            {
                return screenRay.GetPoint(rayDistance);
            }

            return Vector3.zero;
        }
        #endregion

        /// <summary>
        /// Changing the count through here rebuilds every slot and destroys the items they hold.
        /// </summary>
        public void SetNumberPosition(int value)
        {
            NumberPosition = value;
        }
        private void CalculatePosition(int value)
        {
            CalculateSizeEachPosition(value);
        }
        /// <summary>
        /// A rebuild is skipped only when the count is unchanged, slots exist and this is not the
        /// initial call. Otherwise every child, the cell list and the slot data are cleared, and a
        /// value of zero or less leaves no slots. With more than one slot, slot i sits at
        /// floor(width / n * (i + 0.5)) cells; width 12 and n 3 give cells 2, 6 and 10. A single
        /// slot sits at floor(width / 2), so width 9 gives cell 4.
        /// </summary>
        private void CalculateSizeEachPosition(int value, bool initialize = false)
        {
            if (NumberPosition == value && _temporaryPositionData.Count > 0 && !initialize)
            {
                return;
            }
            transform.ClearChildren(true);
            _slotUIList.Clear();
            _temporaryPositionData.Clear();
            if (value <= 0)
            {
                return;
            }

            InventoryGrid inventoryGrid = _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();
            if (inventoryGrid == null) return;

            var sizeGrid = inventoryGrid.GridWidth;
            if (value > 1)
            {
                for (int i = 0; i < value; i++)
                {
                    var newPositionGO = Instantiate(_temporaryPositionPrefab, transform);
                    var posX = Mathf.FloorToInt((float)sizeGrid / value * (i + 0.5f));
                    newPositionGO.transform.localPosition = new Vector3(posX * _gridCellSize.x, 0, 0);
                    PositionShop3DData tmp = new PositionShop3DData
                    {
                        position = newPositionGO.transform.localPosition,
                        transform = newPositionGO.transform
                    };
                    _temporaryPositionData.Add(tmp);
                    newPositionGO.transform.name = "Temporary Position_" + _temporaryPositionData.IndexOf(tmp);
                }
            }
            else
            {
                var newPositionGO = Instantiate(_temporaryPositionPrefab, transform);
                var posX = Mathf.FloorToInt((float)sizeGrid / 2);
                newPositionGO.transform.localPosition = new Vector3(posX * _gridCellSize.x, 0, 0);
                PositionShop3DData tmp = new PositionShop3DData
                {
                    position = newPositionGO.transform.localPosition,
                    transform = newPositionGO.transform
                };
                _temporaryPositionData.Add(tmp);
                newPositionGO.transform.name = "Temporary Position_" + _temporaryPositionData.IndexOf(tmp);
            }
        }
        /// <summary>
        /// Only one- or two-slot rows are moved; other counts keep their CalculateSizeEachPosition
        /// layout. With one slot, the row is centred and then shifted left by half the longer side
        /// of the held item, or of the given item when the slot is empty. Width 10 with a 3 by 2
        /// item gives 5 - 1 = 4 cells. Without moveFollowItemSize the slot goes to floor(width /
        /// 2).
        /// </summary>
        private void MovePosition(bool moveFollowItemSize = false, InstancedItem instancedItem = null)
        {
            InventoryGrid inventoryGrid = _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();
            if (inventoryGrid == null) return;

            var sizeGrid = inventoryGrid.GridWidth;
            var numberPosition = _temporaryPositionData.Count;

            if (numberPosition == 1)
            {
                var checkTmpItem = false;
                var data = _temporaryPositionData[0];
                float posX = Mathf.FloorToInt((float)sizeGrid / 2) * _gridCellSize.x;

                if (moveFollowItemSize && instancedItem != null)
                {
                    int width = instancedItem.ItemData.width;
                    int height = instancedItem.ItemData.height;
                    if (data.item != null)
                    {
                        var tmpItem = data.item.GetComponent<UIInventoryTemporaryItem>();
                        if (tmpItem != null && tmpItem.InstancedItem != null)
                        {
                            width = tmpItem.InstancedItem.ItemData.width;
                            height = tmpItem.InstancedItem.ItemData.height;
                        }
                        else
                        {
                            // The slot holds something with no usable item data, so its GridOrigin
                            // is recomputed below from the passed item.
                            checkTmpItem = true;
                        }
                    }
                    var maxWidth = height >= width ? height : width;
                    posX = (Mathf.FloorToInt((float)sizeGrid / 2) - Mathf.FloorToInt((float)maxWidth / 2)) * _gridCellSize.x;
                }

                data.transform.localPosition = new Vector3(posX, 0, 0);
                if (data.item != null)
                {
                    var tempItem = data.item.GetComponent<UIInventoryTemporaryItem>();
                    if (tempItem && checkTmpItem)
                    {
                        var width = instancedItem.ItemData.width;
                        var height = instancedItem.ItemData.height;
                        var finalWidth = height >= width ? height : width;
                        tempItem.GridOrigin = new Vector2Int(Mathf.FloorToInt((float)sizeGrid / 2) - Mathf.FloorToInt(finalWidth / 2), DistanceFromInventory);
                    }
                }
                _temporaryPositionData[0] = data;
                return;
            }
            else if (numberPosition == 2)
            {
                // The two-slot layout changes only while a slot is free and an item is being
                // placed or dragged.
                if (HaveEmptyPosition && instancedItem != null && moveFollowItemSize)
                {
                    var width = instancedItem.ItemData.width;
                    var height = instancedItem.ItemData.height;
                    for (int i = 0; i < numberPosition; i++)
                    {
                        var checkTmpItem = false;
                        var data = _temporaryPositionData[i];
                        if (data.item != null)
                        {
                            var tempItem = data.item.GetComponent<UIInventoryTemporaryItem>();
                            if (tempItem && tempItem.InstancedItem != null)
                            {
                                width = tempItem.InstancedItem.ItemData.width;
                                height = tempItem.InstancedItem.ItemData.height;
                            }
                            else
                            {
                                checkTmpItem = true;
                            }
                        }
                        var posX = 0f;
                        // Narrow grids use the fixed cells 0 and 8.
                        if (sizeGrid < 12)
                        {
                            posX = i == 0 ? 0 : 8;
                        }
                        else
                        {
                            // Each half of the grid gets the item centred in it, using integer
                            // division that truncates toward zero. Width 12 with a longer side of
                            // 2 gives middle 6, start (6 - 2) / 2 = 2 and end 6 + (12 - 6 - 2) / 2
                            // = 8. A longer side of 8 gives start -1 and end 5.
                            var maxWidth = height >= width ? height : width;
                            var middleSize = Mathf.FloorToInt((float)sizeGrid / 2);
                            var startItemPos = Mathf.FloorToInt((float)middleSize - maxWidth) / 2;
                            var endItemPos = (middleSize + (Mathf.FloorToInt(sizeGrid - middleSize - maxWidth) / 2));
                            posX = i == 0 ? startItemPos : endItemPos;
                        }

                        data.transform.localPosition = new Vector3(posX * _gridCellSize.x, 0, 0);
                        if (data.item != null)
                        {
                            var tempItem = data.item.GetComponent<UIInventoryTemporaryItem>();
                            if (tempItem && checkTmpItem)
                            {
                                tempItem.GridOrigin = new Vector2Int(Mathf.FloorToInt(posX), DistanceFromInventory);
                            }
                        }

                        // The entry is rebuilt so its stored position matches the moved transform.
                        PositionShop3DData newPositionTem = new PositionShop3DData
                        {
                            position = data.transform.localPosition,
                            transform = data.transform,
                            item = data.item
                        };
                        _temporaryPositionData[i] = newPositionTem;
                    }
                    return;
                }
            }
        }
        #region GRID CELL
        /// <summary>
        /// Realigns the slots for the item first, then builds a footprint of cells under each free
        /// slot from the item's grid positions at origin zero in its Up or Left direction. Each
        /// cell sits at gridPos times the cell size in x and z and is scaled to one cell.
        /// _gridCellSize is refreshed only after MovePosition, so that move uses the size read
        /// earlier.
        /// </summary>
        public void CreateGridCell(InstancedItem item)
        {
            MovePosition(true, item);
            var width = item.ItemData.width;
            Dir itemDir = item.ItemData.height >= width ? Dir.Up : Dir.Left;
            List<Vector2Int> gridPosList = new();
            gridPosList = item.ItemData.GetGridPositionList(Vector2Int.zero, itemDir);
            _gridCellSize = backgroundContainerTransform.GetChild(0).transform.lossyScale;
            if (gridPosList != null)
            {
                if (HaveEmptyPosition)
                {
                    for (int j = 0; j < TemporaryPositionData.Count; j++)
                    {
                        PositionShop3DData data = TemporaryPositionData[j];
                        // Footprint cells are only built under free slots. Old cells there are
                        // destroyed first, and their views are dropped from _slotUIList.
                        if (data.item == null)
                        {
                            RemoveSlotViews(data.transform);
                            data.transform.ClearChildren(true);
                            foreach (Vector2Int gridPos in gridPosList)
                            {
                                var slotUI = Instantiate(cell3dPrefab, data.transform);
                                slotUI.transform.name = $"Slot_{gridPos.x}_{gridPos.y}";
                                Vector3 newPos = new Vector3((float)gridPos.x * _gridCellSize.x, 0f, gridPos.y * _gridCellSize.z);
                                slotUI.transform.localPosition = newPos;
                                slotUI.transform.localScale = _gridCellSize;
                                var slot3d = slotUI.GetComponent<GridSlotView3D>();
                                if (slot3d)
                                {
                                    slot3d.GetData();
                                    slot3d.IsTempItem = true;
                                    // The slot index lets a cell map a drop back to its temporary
                                    // slot.
                                    slot3d.InventoryIndex = j;
                                    slot3d.SetState(SlotState.TemporaryHighlight);
                                    _slotUIList.Add(slot3d);
                                    // New cells light up at once only when the highlight is
                                    // already on; otherwise the next EnableGridCell lights them.
                                    if (CanHighlightTemporaryPosition && _isEnableGridCell)
                                    {
                                        slot3d.Highlight();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Coroutine that lights the cells for the given number of seconds. When they are already
        /// on it only waits one frame and then continues the same way. The final DisableGridCell
        /// leaves them on while the movement region is TemporaryPosition.
        /// </summary>
        public IEnumerator FlickerHighlight(float time)
        {
            if (_isEnableGridCell) yield return null;
            EnableGridCell();
            yield return new WaitForSeconds(time);
            DisableGridCell();
        }
        /// <summary>
        /// With no cells the flag stays false, so Update keeps retrying through CheckHighlight.
        /// </summary>
        public void EnableGridCell()
        {
            if (_slotUIList.Count > 0)
            {
                foreach (GridSlotView3D slot in _slotUIList)
                {
                    slot.Highlight();
                }
                _isEnableGridCell = true;
            }
        }
        /// <summary>
        /// Needs a hover target chosen through CurrentTemporaryPosition; the flags keep repeated
        /// calls from re-enabling.
        /// </summary>
        public void EmitEnableHighlight()
        {
            if (_isLockHighlight || _isHighlight) return;
            if (_currentHoverTempItem == null)
            {
                return;
            }
            _currentHoverTempItem.EnableHighlightCell();
            _isHighlight = true;
        }
        public void EmitDisableHighlight()
        {
            if (_isLockHighlight || !_isHighlight) return;
            if (_currentHoverTempItem == null)
            {
                return;
            }
            _currentHoverTempItem.DisableHighlight();
            _isHighlight = false;
        }

        /// <summary>
        /// Cells stay lit while the cursor region is TemporaryPosition, so the drop target stays
        /// visible during a drag. The flag is cleared only when there were cells to unhighlight.
        /// </summary>
        public void DisableGridCell()
        {
            if (_inventoryMovement.CurrentRegion == Region.TemporaryPosition
                && _isEnableGridCell)
            {
                return;
            }
            if (!_isEnableGridCell)
            {
                return;
            }
            if (_slotUIList.Count > 0)
            {
                foreach (GridSlotView3D slot in _slotUIList)
                {
                    slot.Unhighlight();
                }
                _isEnableGridCell = false;
            }
        }
        #endregion
        public void ResetTransformPosition()
        {
            SetPosition();
        }
        /// <summary>
        /// Keeps each slot's transform and position but frees its item and clears its children. The
        /// cell list is emptied because every cell parent has just been cleared. Setting
        /// CurrentTemporaryPosition to 0 points the hover target at slot 0's item, or at nothing
        /// when that slot is empty.
        /// </summary>
        public void ClearAllPosition()
        {
            CurrentTemporaryPosition = 0;
            if (_temporaryPositionData != null && _temporaryPositionData.Count > 0)
            {
                for (int i = 0; i < _temporaryPositionData.Count; i++)
                {
                    var data = _temporaryPositionData[i];
                    data.transform.ClearChildren(true);
                    _temporaryPositionData[i] = new PositionShop3DData
                    {
                        item = null,
                        position = data.position,
                        transform = data.transform
                    };
                    _slotUIList.Clear();
                }
            }
        }
        /// <summary>
        /// Uses the same front-of-chest test as IsUnderChest, but on the given world position. The
        /// first slot whose threshold rectangle contains the position is chosen; a slot at x 2, z
        /// -1 with thresholds 1 and 0.5 accepts (2.6, y, -1.3). Occupied slots are skipped unless
        /// they hold this same item, which returns that item's index with revertToOrigin set. With
        /// no match the result is false and the index is -1.
        /// </summary>
        public bool CheckInRangeInventoryTemporary(InstancedItem instancedItem, Vector3 position, out int positionIndex, out bool revertToOrigin)
        {
            revertToOrigin = false;
            Bounds boundChest = _dynamicChestController.CurrentBounds;
            Vector3 boundCenter = boundChest.center;
            float chestHalfDepth = boundChest.extents.z;
            float chestFrontZ = boundCenter.z - chestHalfDepth;
            var isInremporyPosition = position.z < chestFrontZ;
            bool isInRange = false;
            positionIndex = -1;
            if (isInremporyPosition)
            {
                foreach (var data in _temporaryPositionData)
                {
                    var item = data.transform.position;
                    if (position.x >= item.x - _widthThreshold && position.x <= item.x + _widthThreshold && position.z >= item.z - _lenghtThreshold && position.z <= item.z + _lenghtThreshold)
                    {
                        if (data.item != null)
                        {
                            var tempItem = data.item.GetComponent<UIInventoryTemporaryItem>();
                            if (tempItem && tempItem.InstancedItem == instancedItem)
                            {
                                isInRange = true;
                                positionIndex = tempItem.InventoryIndex;
                                revertToOrigin = true;
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        isInRange = true;
                        positionIndex = _temporaryPositionData.IndexOf(data);
                        break;
                    }
                }
            }

            return isInRange;
        }
        public void PlayItemErrorFeedback()
        {
            foreach (var data in _temporaryPositionData)
            {
                if (data.item != null)
                {
                    var tmpItem = data.item.GetComponent<UIInventoryTemporaryItem>();
                    if (tmpItem != null)
                    {
                        tmpItem.PlayErrorFeedback();
                    }
                }
            }
        }
        /// <summary>
        /// Handles each held item in turn. Its colliders are disabled and its particles played.
        /// Every shared material whose shader name contains UberProp is replaced on its renderer by
        /// a copy, so the fade touches only this item. A tween then drives _DissolveIntensity from
        /// 0 to 1 over weaponDissolveDuration with the dissolve colour forced to black. Only items
        /// with at least one such material get the tween, and only they are removed and sold here.
        /// </summary>
        public void SetWeaponDissolve()
        {
            foreach (var data in _temporaryPositionData)
            {
                if (data.item == null) continue;
                var tempItem = data.item.GetComponent<UIInventoryTemporaryItem>();
                if (!tempItem) continue;
                var collider = data.item.GetComponentsInChildren<Collider>();
                if (collider.Length > 0)
                {
                    foreach (var col in collider)
                    {
                        col.enabled = false;
                    }
                }
                if (tempItem.ParticleSystems.Count > 0)
                {
                    foreach (var particle in tempItem.ParticleSystems)
                    {
                        particle.Play();
                    }
                }
                if (tempItem.ItemContainer != null)
                {
                    var itemTransform = tempItem.ItemContainer;
                    var renders = itemTransform.GetComponentsInChildren<MeshRenderer>();
                    if (renders.Length > 0)
                    {
                        List<Material> allMaterialInstance = new List<Material>();
                        foreach (var render in itemTransform.GetComponentsInChildren<MeshRenderer>())
                        {
                            var materialArray = render.GetComponent<MeshRenderer>().sharedMaterials;
                            var hasDissolveMaterial = materialArray.ToList().FindAll(x => x.shader.name.Contains("UberProp"));
                            List<Material> materialInstances = new();
                            if (hasDissolveMaterial.Count > 0)
                            {
                                foreach (var material in hasDissolveMaterial)
                                {
                                    var newMaterial = Material.Instantiate(material);
                                    var index = materialArray.ToList().IndexOf(material);
                                    materialArray[index] = newMaterial;
                                    materialInstances.Add(newMaterial);
                                }
                                allMaterialInstance.AddRange(materialInstances);
                            }
                            render.GetComponent<MeshRenderer>().materials = materialArray;
                        }
                        if (allMaterialInstance.Count > 0)
                        {
                            DOTween.To(() => 0f, value =>
                            {
                                foreach (var mat in allMaterialInstance)
                                {
                                    if (mat.HasProperty("_DissolveColor") && mat.GetColor("_DissolveColor") != Color.black)
                                    {
                                        mat.EnableKeyword("_DissolveColor");
                                        mat.SetColor("_DissolveColor", Color.black);
                                    }
                                    mat.SetFloat("_DissolveIntensity", value);
                                    mat.EnableKeyword("_USEDISSOLVE");
                                    mat.SetFloat("_USEDISSOLVE", 1);
                                }
                            }, 1f, weaponDissolveDuration).OnStart(() =>
                            {
                                // At tween start the VFX is shortened and the item is sold. Its
                                // slot is freed at once, while its children are destroyed after
                                // one second.
                                SetObjectDissolveStatic(data.item);
                                RemoveItem(data.item, 1f, true);
                            })
                            .OnComplete(() =>
                            {
                                DisableGridCell();
                            });
                        }
                    }
                }
            }
            // Stops looping, runs the dissolve particles three times faster and gives them a
            // random lifetime between 0.3 and 0.5 seconds.
            void SetObjectDissolveStatic(GameObject item)
            {
                var vfxDissolveObject = item.GetComponent<UIInventoryTemporaryItem>().VFXDissolveObject;
                if (vfxDissolveObject != null)
                {
                    foreach (var particle in vfxDissolveObject.GetComponentsInChildren<ParticleSystem>())
                    {
                        ParticleSystem.MainModule particleMainModule = particle.main;
                        particleMainModule.loop = false;
                        particleMainModule.simulationSpeed *= 3f;
                        particleMainModule.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.5f);
                    }

                }
            }
        }

        /// <summary>
        /// An index of -1 uses the first free slot. The item view is parented to the slot, recorded
        /// in its entry and given a GridOrigin that matches the slot layout; then the slots are
        /// realigned. The return value is the slot index.
        /// </summary>
        public int CreateItemAtTemporaryPosition(InstancedItem item, int index, Vector3 scale)
        {
            Transform parentTransform = index == -1 ? GetTemporaryTransform() : _temporaryPositionData[index].transform;
            UIInventoryTemporaryItem temRarItem = Instantiate<UIInventoryTemporaryItem>(_itemPrefab, parentTransform);
            var result = _temporaryPositionData.FindIndex(x => x.transform == parentTransform);
            if (result != -1)
            {
                _temporaryPositionData[result] = new PositionShop3DData
                {
                    item = temRarItem.gameObject,
                    position = _temporaryPositionData[result].position,
                    transform = _temporaryPositionData[result].transform,
                };
                UIInventoryTemporaryItem tmpItem = temRarItem.GetComponent<UIInventoryTemporaryItem>();
                if (tmpItem)
                {
                    InventoryGrid inventoryGrid = _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();
                    // This value is always overwritten for one or two slots. For other counts,
                    // it is the slot's cell as laid out in CalculateSizeEachPosition.
                    var posX = Mathf.FloorToInt((float)inventoryGrid.GridWidth / NumberPosition * (result + 0.5f));
                    var width = item.ItemData.width;
                    var height = item.ItemData.height;
                    var finalWidth = height >= width ? height : width;
                    if (NumberPosition == 1)
                    {
                        // One slot: centre minus half the longer side; width 10 with a 3 by 2 item
                        // gives 5 - 1 = 4.
                        posX = Mathf.FloorToInt(inventoryGrid.GridWidth / 2) - Mathf.FloorToInt((float)finalWidth / 2);
                    }
                    else if (NumberPosition == 2)
                    {
                        // Same two-slot placement as in MovePosition, so the item origin matches
                        // where the slot transform is moved.
                        if (inventoryGrid.GridWidth < 12)
                        {
                            posX = result == 0 ? 0 : 8;
                        }
                        else
                        {
                            var middleSize = Mathf.FloorToInt((float)inventoryGrid.GridWidth / 2);
                            var startItemPos = Mathf.FloorToInt((float)middleSize - finalWidth) / 2;
                            var endItemPos = (middleSize + (Mathf.FloorToInt((float)(inventoryGrid.GridWidth - middleSize - finalWidth)) / 2));
                            posX = result == 0 ? startItemPos : endItemPos;
                        }
                    }
                    tmpItem.GridOrigin = new Vector2Int(Mathf.FloorToInt(posX), DistanceFromInventory);
                    MovePosition(true, item);
                }
            }
            // Divides out the parent's local scale so the item keeps the prefab's size; prefab
            // scale 1 under a parent at 2 gives 0.5.
            var tmpLocalScale = parentTransform.localScale;
            var ori = _itemPrefab.transform.localScale;
            temRarItem.transform.localScale = new Vector3(ori.x / tmpLocalScale.x, ori.y / tmpLocalScale.y, ori.z / tmpLocalScale.z);
            temRarItem.InventoryIndex = result;
            temRarItem.SetItem(item, scale, true);
            // The remaining free slots lose their footprint cells, so CreateGridCell must run
            // again before the next item is shown there.
            if (HaveEmptyPosition)
            {
                foreach (var data in _temporaryPositionData)
                {
                    if (data.item == null)
                    {
                        RemoveSlotViews(data.transform);
                        data.transform.ClearChildren(true);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Finds the slot whose transform is the item's parent. Its cell views leave _slotUIList
        /// before anything is destroyed, and with addMoney the sell price from the inventory
        /// manager is added as gold and the sell sound plays. A positive delay destroys the slot's
        /// children after that many seconds. The entry is marked free at once in either case, so a
        /// new item can take the slot while the old one fades. An item outside any slot has its
        /// parent's children cleared instead.
        /// </summary>
        public void RemoveItem(GameObject item, float delayTime = 0f, bool addMoney = false)
        {
            var parentTransform = item.transform.parent;
            var posIndex = _temporaryPositionData.FindIndex(x => x.transform == parentTransform);
            if (posIndex != -1)
            {
                var gridViews = parentTransform.GetComponentsInChildren<GridSlotView3D>();
                foreach (var gridView in gridViews)
                {
                    if (_slotUIList.Contains(gridView))
                    {
                        _slotUIList.Remove(gridView);
                    }
                }
                if (addMoney)
                {
                    var instancedItemData = _temporaryPositionData[posIndex].item.GetComponent<UIInventoryTemporaryItem>();
                    if (instancedItemData)
                    {
                        var sellPrice = _inventoryManager.GetSellPrice(instancedItemData.InstancedItem);
                        _characterActor.AddGold(sellPrice, true);
                        _soundPlayer.PlayUISound(GameSoundID.SellItem);
                    }
                }
                if (delayTime > 0f)
                {
                    for (int i = 0; i < _temporaryPositionData[posIndex].transform.childCount; i++)
                    {
                        Destroy(_temporaryPositionData[posIndex].transform.GetChild(i).gameObject, delayTime);
                    }
                }
                else
                {
                    _temporaryPositionData[posIndex].transform.ClearChildren(false);
                }
                _temporaryPositionData[posIndex] = new PositionShop3DData
                {
                    position = _temporaryPositionData[posIndex].position,
                    transform = _temporaryPositionData[posIndex].transform,
                    item = null
                };
            }
            else
            {
                parentTransform.ClearChildren(true);
            }
        }
        /// <summary>
        /// Returns null when every slot is occupied.
        /// </summary>
        private Transform GetTemporaryTransform()
        {
            return _temporaryPositionData.Where(data => data.item == null).Select(data => data.transform).FirstOrDefault();
        }
        /// <summary>
        /// Called before a slot's children are cleared, so the highlight loops never reach
        /// destroyed views.
        /// </summary>
        private void RemoveSlotViews(Transform parent)
        {
            foreach (var gridView in parent.GetComponentsInChildren<GridSlotView3D>())
            {
                _slotUIList.Remove(gridView);
            }
        }
        #region  Override Action
        /// <summary>
        /// After the chest grows, the row is moved to the new background position and cell size.
        /// </summary>
        public void HandleOnExpansion()
        {
            CheckMovePosition();
        }
        private void CheckMovePosition()
        {
            if (_dynamicChestController == null) return;
            SetPosition();
        }
        #endregion
        #region Common
        /// <summary>
        /// Moves the root to the background's x and z, offset in z by DistanceFromInventory cells,
        /// keeping its own y, and refreshes the cell size. Services are resolved lazily because
        /// this can run before Awake. When the feature is enabled and the unlocked count differs
        /// from NumberPosition, the slots are rebuilt, which destroys held items. The final
        /// MovePosition passes no item, so it only recentres a single slot.
        /// </summary>
        private void SetPosition()
        {
            var backgroundPosition = backgroundContainerTransform.position;
            _gridCellSize = backgroundContainerTransform.GetChild(0).transform.lossyScale;
            if (_inventoryManager == null)
            {
                _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            }
            transform.position = new Vector3(backgroundPosition.x, transform.position.y, backgroundPosition.z + (DistanceFromInventory * _gridCellSize.z));
            if (_gameStateProvider == null)
            {
                _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            }
            if (_unlockStatusProvider == null)
            {
                _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            }
            var isPositionUnlock = _unlockStatusProvider.IsFeatureUnlocked(FeatureID.TemporaryPosition) ? 1 : 0;
            if (_gameStateProvider.GameConfig.useInventoryTemporaryPosition &&
            (_gameStateProvider.GameConfig.numberTemporaryPosition + isPositionUnlock != NumberPosition))
            {
                UpdateNumberOfPositions();
            }
            MovePosition();
        }
        [Header("Debug")]
        [SerializeField]
        private bool debugDraw;
        /// <summary>
        /// White box: a chest-sized area directly in front of the chest's front face, just below
        /// the ground plane. Cyan boxes: one per slot, sized by the drop thresholds.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!debugDraw) return;
            Bounds boundChest = _dynamicChestController.CurrentBounds;
            Vector3 boundCenter = boundChest.center;
            float chestHalfWidth = boundChest.extents.x;
            float chestHalfDepth = boundChest.extents.z;
            Gizmos.color = Color.white;
            var posBox = new Vector3(boundCenter.x, -0.25f, boundCenter.z - chestHalfDepth * 2f);
            Vector3 sizeBox = new Vector3(chestHalfWidth * 2f, 0.15f, chestHalfDepth * 2f);
            Gizmos.DrawCube(posBox, sizeBox);
            Gizmos.color = Color.cyan;
            if (_temporaryPositionData != null && _temporaryPositionData.Count > 0)
            {
                foreach (var data in _temporaryPositionData)
                {
                    var position = data.transform.position;
                    var sizeBox2 = new Vector3(_widthThreshold, 0.35f, _lenghtThreshold);
                    Gizmos.DrawCube(position, sizeBox2);
                }
            }
        }
        #endregion
    }
}
