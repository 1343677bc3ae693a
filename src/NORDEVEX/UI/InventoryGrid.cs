/*
 * Keeps an inventory as a Grid of GridSlot cells plus a list of GridPlacedItem, and answers
 * queries on it: item and weapon counts, shared tags, placement checks and coordinate conversion.
 * Cells can be locked; UnlockCell frees single cells and Grow rebuilds a larger grid, shifting
 * existing cells and item origins to match. GetItemPowerUps resolves combination rules between
 * neighbouring items, using BitGrid masks that GetAffectingGrid builds, then applies dynamic
 * resolvers and returns merged power-up lists. Serialize and Deserialize round-trip the grid size,
 * unlocked cells and items; Deserialize and ReInitialize destroy items and dispose slots before
 * rebuilding. Several members are virtual no-ops here (PlaceItem, InitializeSlot, the cameras and
 * containers), and Grow and Deserialize need InitializeSlot to return a real slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class InventoryGrid : MonoBehaviour, IInitialization, IItemCollection
    {
        /// <summary>
        /// Raised only through EmitGridUpdated, which RemoveItem and Deserialize call.
        /// </summary>
        public event Action OnGridUpdated;
        
        public int GridWidth => gridWidth;
        public int GridHeight => gridHeight;

        [SerializeField]
        public InventoryGrowMode growMode;
        
        [SerializeField]
        protected InventoryGridType inventoryType;
        [SerializeField]
        protected float cellSize = 100;
        [SerializeField]
        protected GridPlacedItem placedItemPrefab;
        [SerializeField]
        protected Transform backgroundContainerTransform;

        /// <summary>
        /// Current size in cells; Grow and Deserialize overwrite both, so they follow _grid's
        /// dimensions after those calls.
        /// </summary>
        [SerializeField]
        protected int gridWidth, gridHeight;

        private IShopItem3DProvider _shopItem3DProvider;
        private IInventoryTemporary _inventoryTemporary;
        private IWeaponStatProvider _weaponStatProvider;
        private ICharacterStatProvider _characterStatProvider;

        /// <summary>
        /// ReInitialize clears this flag before calling Initialization again.
        /// </summary>
        protected bool _initialized;
        /// <summary>
        /// Cell storage. Grow and Deserialize replace it with a new grid, and ReInitialize sets it
        /// to null before calling Initialization.
        /// </summary>
        protected Grid<GridSlot> _grid;
        /// <summary>
        /// Never changed in the shown code, so ConvertLocalPosition divides raw local coordinates
        /// by cellSize.
        /// </summary>
        private Vector3 _gridOriginPosition = Vector3.zero;

        /// <summary>
        /// Kept apart from the item references stored in _grid cells; RemoveItem updates both,
        /// while UnlockGrid clears only the cells.
        /// </summary>
        protected List<GridPlacedItem> _placedItems = new List<GridPlacedItem>();

        /// <summary>
        /// When set, UnlockCell hands its callback to expansionBehavior.Expand and Deserialize
        /// calls expansionBehavior.UpdateLayout.
        /// </summary>
        [SerializeField]
        protected bool enableExpansionBehavior;
        [SerializeField]
        protected InventoryExpansionBehavior expansionBehavior;

        public virtual IInventoryHighlighter InventoryHighlighter { get; }
        public virtual IPlacementGhosting PlacementGhosting { get; }
        public Grid<GridSlot> Grid => _grid;
        public float CellSize => cellSize;
        public virtual RectTransform ItemContainer { get; }
        public virtual Transform ItemContainerTransform { get; }
        public virtual Transform UIContainerTransform { get; }
        public virtual Camera ViewCamera { get; }
        public virtual Camera CanvasCamera { get; }
        public List<GridPlacedItem> PlacedItems => _placedItems;
        public InventoryGridType InventoryType => inventoryType;
        /// <summary>
        /// Counts only placed items whose data is an InventoryWeaponData; other item kinds are
        /// ignored.
        /// </summary>
        public int WeaponCount => _placedItems.Count(placedItem => placedItem.ItemData is InventoryWeaponData);
        private GridPlacedItem[] WeaponItems =>
            _placedItems.Where(placedItem => placedItem.ItemData is InventoryWeaponData).ToArray();

        /// <summary>
        /// Tags and meta tags carried by every placed weapon. The first weapon's lists supply the
        /// candidates, because a tag all weapons share must also be on the first one. Example:
        /// weapons with {Fire, Sword} and {Fire} give [Fire]. The list is empty when no weapon is
        /// placed, and a tag listed twice on the first weapon is added twice.
        /// </summary>
        public List<ItemTag> CommonWeaponTagsAndMetaTags
        {
            get
            {
                var tagsList = new List<ItemTag>();

                var weaponItems = WeaponItems;

                if (weaponItems.Length == 0) return tagsList;

                var placedWeapon = weaponItems[0];
                foreach (var itemTag in placedWeapon.ItemData.tags)
                {
                    var result = weaponItems.All(placedItem => placedItem.ItemData.HasTag(itemTag));

                    if (result)
                        tagsList.Add(itemTag);
                }

                foreach (var itemMetaTag in placedWeapon.ItemData.metaTags)
                {
                    var result = weaponItems.All(placedItem => placedItem.ItemData.metaTags.Contains(itemMetaTag));

                    if (result)
                        tagsList.Add(itemMetaTag);
                }

                return tagsList;
            }
        }

        public int GetNumberOfItemsWithId(ItemID itemID)
        {
            return _placedItems.Count(placedItem => placedItem.ItemData.ItemID == itemID);
        }

        /// <summary>
        /// Counts weapons whose tags include targetTag. When requiredRarity is given, items of any
        /// other rarity are rejected before the weapon check.
        /// </summary>
        public int GetWeaponsCountOfTag(ItemTag targetTag, ItemRarity? requiredRarity = null)
        {
            return _placedItems.Count(placedItem =>
            {
                if (requiredRarity != null && placedItem.InstancedItem.Rarity != requiredRarity) return false;
                return placedItem.ItemData is InventoryWeaponData &&
                       placedItem.ItemData.tags.Any(itemTag => itemTag == targetTag);
            });
        }

        /// <summary>
        /// Same as GetWeaponsCountOfTag, but matches against metaTags instead of tags.
        /// </summary>
        public int GetWeaponsCountOfMetaTag(ItemTag targetTag, ItemRarity? requiredRarity = null)
        {
            return _placedItems.Count(placedItem =>
            {
                if (requiredRarity != null && placedItem.InstancedItem.Rarity != requiredRarity) return false;
                return placedItem.ItemData is InventoryWeaponData &&
                       placedItem.ItemData.metaTags.Any(itemMetaTag => itemMetaTag == targetTag);
            });
        }

        /// <summary>
        /// True when every placed weapon has the rarity of the first weapon in the list, with that
        /// rarity in baseRarity; non-weapon items are ignored. With no weapon placed it returns
        /// false and leaves baseRarity as Common.
        /// </summary>
        public bool AllWeaponsOfRarity(out ItemRarity baseRarity)
        {
            baseRarity = ItemRarity.Common;

            var baseItem = _placedItems.Find((placedItem) => placedItem.ItemData is InventoryWeaponData);
            if (baseItem == null) return false;

            var expectedAllRarity = baseItem.InstancedItem.Rarity;

            if (_placedItems.All(placedItem =>
                    !(placedItem.ItemData is InventoryWeaponData) || placedItem.InstancedItem.Rarity == expectedAllRarity))
            {
                baseRarity = expectedAllRarity;
                return true;
            }

            return false;
        }

        public Vector2Int GetSizeInventory()
        {
            return new Vector2Int(gridWidth, gridHeight);
        }

        /// <summary>
        /// The base has no view to raycast into, so it reports no hit at the zero vector.
        /// </summary>
        public virtual bool RaycastScreenPointToWorldPoint(Vector3 screenPt, out Vector3 hitPos)
        {
            hitPos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// The base reports failure with (-1, -1), which is outside any grid.
        /// </summary>
        public virtual bool ConvertScreenPointToGridPosition(Vector3 screenPt, out Vector2Int gridPosition)
        {
            gridPosition = new Vector2Int(-1, -1);
            return false;
        }

        /// <summary>
        /// True only when the screen point maps to a cell and a non-dragged item covers that cell.
        /// </summary>
        public bool HasPlacedItemAtScreenPosition(Vector2 screenPosition)
        {
            return ConvertScreenPointToGridPosition(screenPosition, out var gridPosition) &&
                   FirstItemAtPosition(gridPosition) != null;
        }

        public virtual void Initialization()
        {
            if (_initialized)
            {
                _initialized = true;
            }
        }

        /// <summary>
        /// Runs Initialization from Awake, so setup happens before Start on this object.
        /// </summary>
        protected virtual void Awake()
        {
            Initialization();
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnCellUnlocked(Vector2Int gridPosition)
        {
        }

        public virtual void SetPromptStatus(bool isPrompt)
        {
        }

        public void SetInteractability(bool enable)
        {
            _placedItems.ForEach(x => x.SetInteractability(enable));
        }

        /// <summary>
        /// Unlocks a cell only when it is in range and still locked, then notifies OnCellUnlocked;
        /// otherwise nothing changes and no hook runs.
        /// </summary>
        public void UnlockCell(Vector2Int gridPosition)
        {
            if (_grid.Contains(gridPosition) && _grid[gridPosition].IsLocked)
            {
                _grid[gridPosition].IsLocked = false;

                OnCellUnlocked(gridPosition);
            }
        }

        /// <summary>
        /// The callback is handled in every branch: invoked directly when the cell is out of range,
        /// already unlocked, or when expansion is off; when expansion is on it is passed to
        /// expansionBehavior.Expand instead of being invoked here.
        /// </summary>
        public virtual void UnlockCell(Vector2Int gridPosition, Action onCellUnlockCallback)
        {
            if (_grid.Contains(gridPosition) && _grid[gridPosition].IsLocked)
            {
                _grid[gridPosition].IsLocked = false;

                if (enableExpansionBehavior)
                {
                    OnCellUnlocked(gridPosition);
                    expansionBehavior.Expand(onCellUnlockCallback);
                }
                else
                {
                    OnCellUnlocked(gridPosition);
                    onCellUnlockCallback.Invoke();
                }
            }
            else
            {
                onCellUnlockCallback.Invoke();
            }
        }

        public void ClearGrid()
        {
            // Copies the items into a list first, because RemoveItem clears the same cells that
            // the lazy AllPlacedItems enumeration is walking.
            foreach (var placedItem in new List<GridPlacedItem>(AllPlacedItems()))
            {
                RemoveItem(placedItem);
            }
        }

        /// <summary>
        /// Tries origins in AllCells order and returns the first one where every offset lands in
        /// range on a cell without an item. Unlike IsItemPlaceable, this check does not look at
        /// IsLocked. Returns null when no origin fits.
        /// </summary>
        public Vector2Int? FindFirstFreeMatchingOrigin(List<Vector2Int> gridPositionList)
        {
            foreach (var gridOriginPos in _grid.AllCells())
            {
                if (gridPositionList.TrueForAll(
                    p => IsValidGridPosition(gridOriginPos + p) && !_grid[gridOriginPos + p].HasPlacedItem))
                {
                    return gridOriginPos;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks every cell and yields each item once, even though a multi-cell item is referenced
        /// from several cells; the hash set removes repeats. Enumeration is lazy, so it reads the
        /// grid as it is at each step.
        /// </summary>
        public IEnumerable<GridPlacedItem> AllPlacedItems()
        {
            HashSet<GridPlacedItem> hs = new();
            foreach (var gridPos in _grid.AllCells())
            {
                if (_grid[gridPos].HasPlacedItem && !hs.Contains(_grid[gridPos].PlacedItem))
                {
                    hs.Add(_grid[gridPos].PlacedItem);
                    yield return _grid[gridPos].PlacedItem;
                }
            }
        }

        /// <summary>
        /// Read from _placedItems, not from the grid cells, so items freed by UnlockGrid are still
        /// returned.
        /// </summary>
        public IEnumerable<InstancedItem> AllInstancedItems()
        {
            foreach (var placedItem in _placedItems)
            {
                yield return placedItem.InstancedItem;
            }
        }

        public bool ContainsItem(InstancedItem instancedItem)
        {
            return AllInstancedItems().Contains(instancedItem);
        }

        public bool IsValidGridPosition(Vector2Int gridPosition)
        {
            return _grid.Contains(gridPosition);
        }

        /// <summary>
        /// Floors local X and Y into cell indices. Example with cellSize 100: (250, -10) becomes
        /// (2, -1); negative coordinates give negative indices, which IsValidGridPosition rejects.
        /// </summary>
        public Vector2Int ConvertLocalPosition(Vector3 position)
        {
            var x = Mathf.FloorToInt((position.x - _gridOriginPosition.x) / cellSize);
            var y = Mathf.FloorToInt((position.y - _gridOriginPosition.y) / cellSize);
            return new Vector2Int(x, y);
        }

        /// <summary>
        /// Returns the cell corner on the X-Z plane with Y at zero, while ConvertLocalPosition
        /// reads X and Y, so the two methods are not inverses of each other.
        /// </summary>
        public Vector3 LocalPositionForCell(Vector2Int gridPosition)
        {
            return new Vector3(gridPosition.x * cellSize, 0, gridPosition.y * cellSize);
        }

        /// <summary>
        /// Uses the X-Y plane: (2, 3) with cellSize 100 gives (200, 300, 0).
        /// </summary>
        public Vector3 GetRelativePosition(int x, int y)
        {
            Vector3 relativeLocation = new Vector3(x, y) * cellSize;

            return relativeLocation;
        }

        /// <summary>
        /// Rejects the placement as soon as any covered cell is out of range, locked or already
        /// holding an item. Items whose cells were cleared by UnlockGrid do not block.
        /// </summary>
        public bool IsItemPlaceable(InventoryItemData itemData, Vector2Int placeObjectOrigin,
            Dir dir)
        {
            var gridPositionList = itemData.GetGridPositionList(placeObjectOrigin, dir);
            foreach (var gridPos in gridPositionList)
            {
                if (!_grid.Contains(gridPos))
                    return false;

                if (_grid[gridPos].IsLocked)
                    return false;

                if (_grid[gridPos].HasPlacedItem)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The base places nothing and returns false. Deserialize calls it once for each saved
        /// item.
        /// </summary>
        public virtual bool PlaceItem(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit,
            bool reportItemCountUpdated = true)
        {
            return false;
        }

        public virtual GridPlacedItem InstantiateGridPlacedItem()
        {
            return null;
        }

        public virtual void RefreshPlacedItem(GridPlacedItem item)
        {
        }

        /// <summary>
        /// Refreshes every placed item holding this instance, so an instance listed more than once
        /// is refreshed each time.
        /// </summary>
        public void RefreshInstancedItem(InstancedItem instancedItem)
        {
            foreach (var placedItem in _placedItems)
            {
                if (placedItem.InstancedItem == instancedItem)
                {
                    RefreshPlacedItem(placedItem);
                }
            }
        }

        /// <summary>
        /// Scans _placedItems in order and skips items that are being dragged, so the result is the
        /// first non-dragged item whose footprint covers the cell.
        /// </summary>
        public GridPlacedItem FirstItemAtPosition(Vector2Int gridPosition)
        {
            foreach (var placedItem in _placedItems)
            {
                if (placedItem.IsDrag)
                {
                    continue;
                }

                if (placedItem.GetGridPositionList().Contains(gridPosition)) return placedItem;
            }

            return null;
        }

        /// <summary>
        /// Returns the first item in the list with IsDrag set; the gridPosition argument is not
        /// read.
        /// </summary>
        public GridPlacedItem GetItemDragging(Vector2Int gridPosition)
        {
            foreach (var placedItem in _placedItems)
            {
                if (placedItem.IsDrag)
                {
                    return placedItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Requires the item's origin to be in range. It then counts as contained when it is in
        /// _placedItems or when any of its cells in the grid references it, so an item that
        /// UnlockGrid cleared from the cells but kept in the list still counts.
        /// </summary>
        public bool ContainsItem(GridPlacedItem placedItem)
        {
            if (IsValidGridPosition(placedItem.GridOrigin))
            {
                if (_placedItems.Contains(placedItem))
                    return true;

                if (placedItem.GetGridPositionList().Any(aPos =>
                        _grid.Contains(aPos) && _grid[aPos].PlacedItem == placedItem))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Destroys the item, clears its cells, drops it from the list and clears the highlight.
        /// OnGridUpdated is raised even when the item was not contained.
        /// </summary>
        public virtual void RemoveItem(GridPlacedItem placedItem)
        {
            if (ContainsItem(placedItem))
            {
                placedItem.DestroySelf();

                foreach (var pos in placedItem.GetGridPositionList())
                {
                    _grid[pos].ClearPlacedItem();
                }

                _placedItems.Remove(placedItem);

                InventoryHighlighter.Unhighlight();
            }

            EmitGridUpdated();
        }

        //Remove item without destroying
        public void UnlockGrid(GridPlacedItem placedItem)
        {
            if (ContainsItem(placedItem))
            {
                foreach (var pos in placedItem.GetGridPositionList())
                {
                    _grid[pos].ClearPlacedItem();
                }
            }
        }

        public void EmitGridItemPlaced(GridPlacedItem placedItem, int x, int y)
        {

        }
        
        public virtual void ScaleInventoryGrid(float value)
        {
        }
        
        public void EmitGridUpdated()
        {
            OnGridUpdated?.Invoke();
        }

        public Grid<GridSlot> GetGrid()
        {
            return Grid;
        }

        /// <summary>
        /// Lists every locked cell that has at least one unlocked four-way neighbour, together with
        /// the count of such neighbours. Example: a locked cell with unlocked cells on its left and
        /// above gets adjacentUnlockedCells 2. Out-of-range neighbours are not counted.
        /// </summary>
        public List<GridPositionInfo> AllExpandablesCells()
        {
            HashSet<Vector2Int> posSet = new HashSet<Vector2Int>();
            var directions = RGUtility.Directions4;

            var directionsList = new List<Vector2Int>(directions);
            foreach (var gridPosition in _grid.AllCells())
            {
                if (!_grid[gridPosition].IsLocked) continue;

                bool unlockedAdjacent = directions.Any(aPos =>
                    _grid.Contains(gridPosition + aPos) && !_grid[gridPosition + aPos].IsLocked);

                if (unlockedAdjacent)
                {
                    posSet.Add(gridPosition);
                }
            }
            return posSet.Select(gridPosition => new GridPositionInfo
            {
                position = gridPosition,
                adjacentUnlockedCells = directionsList.FindAll(
                        d => _grid.Contains(gridPosition + d) && !_grid[gridPosition + d].IsLocked)
                    .Count
            }).ToList();
        }

        public virtual Bounds CalculateBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// Checks the edges in the order left, right, bottom, top, and returns the outward vector
        /// for the first edge that has an unlocked cell on it; returns zero when none has. Example:
        /// an unlocked cell at X 0 gives (-1, 0) even if the right edge also has one.
        /// </summary>
        public Vector2Int DetermineGrowVector()
        {
            bool lockedLeft = _grid.AllCellsWhere(cell => !cell.IsLocked && cell.X == 0).Any();

            if (lockedLeft)
            {
                return new Vector2Int(-1, 0);
            }

            bool lockedRight = _grid.AllCellsWhere(cell => !cell.IsLocked && cell.X >= (gridWidth - 1)).Any();

            if (lockedRight)
            {
                return new Vector2Int(1, 0);
            }

            bool lockedDown = _grid.AllCellsWhere(cell => !cell.IsLocked && cell.Y == 0).Any();

            if (lockedDown)
            {
                return new Vector2Int(0, -1);
            }

            bool lockedUp = _grid.AllCellsWhere(cell => !cell.IsLocked && cell.Y >= (gridHeight - 1)).Any();

            if (lockedUp)
            {
                return new Vector2Int(0, 1);
            }

            return Vector2Int.zero;
        }

        /// <summary>
        /// Runs the same four edge tests as DetermineGrowVector but collects a vector for every
        /// edge that matches, in the same order.
        /// </summary>
        public List<Vector2Int> DetermineGrowVectors()
        {
            List<Vector2Int> growVectors = new List<Vector2Int>();
            bool lockedLeft = _grid.AllCellsWhere(cell => !cell.IsLocked && cell.X == 0).Any();

            if (lockedLeft)
            {
                growVectors.Add(new Vector2Int(-1, 0));
            }

            bool lockedRight = _grid.AllCellsWhere(cell => !cell.IsLocked && cell.X >= (gridWidth - 1)).Any();

            if (lockedRight)
            {
                growVectors.Add(new Vector2Int(1, 0));
            }

            bool lockedDown = _grid.AllCellsWhere(cell => !cell.IsLocked && cell.Y == 0).Any();

            if (lockedDown)
            {
                growVectors.Add(new Vector2Int(0, -1));
            }

            bool lockedUp = _grid.AllCellsWhere(cell => !cell.IsLocked && cell.Y >= (gridHeight - 1)).Any();

            if (lockedUp)
            {
                growVectors.Add(new Vector2Int(0, 1));
            }

            return growVectors;
        }

        /// <summary>
        /// Builds a larger grid whose size grows by the absolute vector components. A negative
        /// component grows toward the left or bottom, so old cells are copied at an offset and item
        /// origins move by it. Example: a 5x4 grid grown by (-1, 0) becomes 6x4 with offset (1, 0),
        /// and the old cell (0, 0) becomes (1, 0). Positive growth adds cells at the far edge with
        /// zero offset.
        /// </summary>
        public void Grow(Vector2Int growVector)
        {
            int gx = growVector.x, gy = growVector.y;

            // These locals hide the fields of the same names until the fields are assigned below.
            int gridWidth = this.gridWidth + Mathf.Abs(gx);
            int gridHeight = this.gridHeight + Mathf.Abs(gy);

            int offsetX = (gx < 0) ? Mathf.Abs(gx) : 0;
            int offsetY = (gy < 0) ? Mathf.Abs(gy) : 0;

            Grid<GridSlot> grid = new Grid<GridSlot>(gridWidth, gridHeight);

            //copy grid
            grid.Copy(this._grid, offsetX, offsetY);

            // Cells that the copy left null get new slots from InitializeSlot. ToList takes a
            // snapshot first, because the loop assigns into the grid it would otherwise be
            // enumerating.
            foreach (var gridPos in grid.AllCellsWhere(x => x == null).ToList())
            {
                grid[gridPos] = InitializeSlot(grid, gridPos.x, gridPos.y);
            }

            // Every slot, old or new, is given the new grid and its new coordinates.
            foreach (var gridPos in grid.AllCells())
            {
                grid[gridPos].UpdateGridData(grid, gridPos.x, gridPos.y, true);
            }

            this._grid = grid;
            this.gridWidth = gridWidth;
            this.gridHeight = gridHeight;

            // Origins are shifted before the refresh so that RefreshPlacedItem sees the new
            // positions.
            _placedItems.ForEach(item =>
            {
                item.GridOrigin += new Vector2Int(offsetX, offsetY);
            });

            _placedItems.ForEach(RefreshPlacedItem);
        }

        protected virtual GridSlot InitializeSlot(Grid<GridSlot> grid, int x, int y)
        {
            return null;
        }

        protected virtual void Update()
        {
        }

        /// <summary>
        /// Marks in bitGrid the cells that a rule mask reaches from an item. Reset runs first so a
        /// reused BitGrid does not keep marks from earlier rules. "any" marks every cell and stops.
        /// Otherwise the flags add up: diagonal and four-way neighbours of each occupied cell,
        /// whole columns across the item's X range, and whole rows across its Y range. Example: a
        /// 1x1 item at (2, 2) with adjacent marks (1, 2), (3, 2), (2, 1) and (2, 3). Marks outside
        /// the BitGrid are skipped.
        /// </summary>
        public void GetAffectingGrid(GridPlacedItem item, GridMatchingMask mask, BitGrid bitGrid)
        {
            bitGrid.Reset();
            if (mask.any)
            {
                bitGrid.SetAll(true);
                return;
            }

            var itemBounds = item.GetGridPositionListFast();
            // An item with an empty footprint leaves every cell clear.
            if (itemBounds.Count == 0) return;

            if (mask.diagonal)
            {
                foreach (var gridPos in itemBounds)
                {
                    foreach (var diagonalDir in RGUtility.Directions4Diagonal)
                    {
                        var p = gridPos + diagonalDir;
                        if (bitGrid.Contains(p)) bitGrid[p] = true;
                    }
                }
            }

            if (mask.adjacent)
            {
                foreach (var gridPos in itemBounds)
                {
                    foreach (var adjacentDir in RGUtility.Directions4)
                    {
                        var posAdj = gridPos + adjacentDir;
                        if (bitGrid.Contains(posAdj)) bitGrid[posAdj] = true;
                    }
                }
            }

            if (mask.column)
            {
                // Column mode marks every X from the footprint's smallest to largest, over the
                // full grid height.
                var minX = itemBounds.Min((p) => p.x);
                var maxX = itemBounds.Max((p) => p.x);
                for (var x = minX; x <= maxX; ++x)
                {
                    for (var y = 0; y < _grid.Height; ++y)
                    {
                        var p = new Vector2Int(x, y);
                        if (bitGrid.Contains(p)) bitGrid[p] = true;
                    }
                }
            }

            if (mask.row)
            {
                var minY = itemBounds.Min((p) => p.y);
                var maxY = itemBounds.Max((p) => p.y);
                for (var y = minY; y <= maxY; ++y)
                {
                    for (var x = 0; x < _grid.Width; ++x)
                    {
                        var p = new Vector2Int(x, y);
                        if (bitGrid.Contains(p)) bitGrid[p] = true;
                    }
                }
            }
        }

        /// <summary>
        /// True if any cell of otherItem is both inside the BitGrid and marked.
        /// </summary>
        public bool IsMaskContain(BitGrid bitGrid, GridPlacedItem otherItem)
        {
            foreach (var pos in otherItem.GetGridPositionListFast())
            {
                if (bitGrid.Contains(pos) && bitGrid[pos])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the placed item holding instancedItem, either as its own instance or as one of its
        /// components; with no match, all three outputs are empty lists. It then gathers power-ups
        /// in stages: this item's EffectOnOtherItems rules, other items'
        /// ReceiveEffectFromOtherItems rules, MatchRule cancelling, dynamic tags and set bonuses,
        /// secondary damage, then converters and injectors. The power-up lists are merged at the
        /// end.
        /// </summary>
        public void GetItemPowerUps(InstancedItem instancedItem, out List<ItemPowerUp> outItemPowerUps,
            out List<DynamicPowerUpResolverBase> outDynamicPowerups, out List<Powerup> outPowerUps)
        {
            var item = _placedItems.Find(x =>
            {
                if (x.InstancedItem.Components != null)
                {
                    for (var i = 0; i < x.InstancedItem.Components.Count; i++)
                    {
                        var comp = x.InstancedItem.Components[i];
                        if (comp == instancedItem) return comp == instancedItem;
                    }
                }

                return x.InstancedItem == instancedItem;
            });

            if (item == null)
            {
                outItemPowerUps = new List<ItemPowerUp>();
                outPowerUps = new List<Powerup>();
                outDynamicPowerups = new List<DynamicPowerUpResolverBase>();
                return;
            }

            //Resolve combination effects
            List<ItemPowerUp> itemPowerUps = new List<ItemPowerUp>();
            List<Powerup> localPowerUps = new List<Powerup>();
            List<DynamicPowerUpResolverBase> dynamicPowerUpResolvers = new();

            // One BitGrid, sized from the current width and height, is reused for every mask;
            // GetAffectingGrid resets it on each call.
            var bitGrid = new BitGrid(gridWidth, gridHeight);
            foreach (var combination in item.ItemData.combinationData.rules)
            {
                if (combination.effectType == CombinationEffectType.EffectOnOtherItems)
                {
                    GetAffectingGrid(item, combination.mask, bitGrid);

                    // A negated rule applies only when no other matching item lies inside the
                    // mask. In that case there is no source item, so the resolvers record a null
                    // sourceInstancedItem.
                    if (combination.negate)
                    {
                        var bMatchNone = true;
                        InstancedItem sourceInstancedItem = null;
                        foreach (var otherItem in _placedItems)
                        {
                            if (otherItem != item && combination.Match(otherItem.InstancedItem) &&
                                IsMaskContain(bitGrid, otherItem))
                            {
                                sourceInstancedItem = otherItem.InstancedItem;
                                bMatchNone = false;
                                break;
                            }
                        }

                        if (bMatchNone)
                        {
                            if (combination.modifyWeapons)
                            {
                                itemPowerUps.AddRange(combination.itemPowerUps);
                                dynamicPowerUpResolvers.AddRange(combination.itemDynamicPowerUps.Select(x => new DynamicPowerUpResolverBase()
                                {
                                    sourceInstancedItem = sourceInstancedItem,
                                    dynamicPowerUpResolver = x,
                                    affectedInstancedItem = instancedItem
                                }));
                            }
                            localPowerUps.AddRange(combination.powerUps);
                        }
                    }
                    else
                    {
                        // A non-negated rule applies once per matching item. Two matching
                        // neighbours add its power-ups twice before they are merged.
                        foreach (var otherItem in _placedItems)
                        {
                            if (otherItem != item && IsMaskContain(bitGrid, otherItem)
                                                  && combination.Match(otherItem.InstancedItem))
                            {
                                if (combination.modifyWeapons)
                                {
                                    itemPowerUps.AddRange(combination.itemPowerUps);
                                    dynamicPowerUpResolvers.AddRange(combination.itemDynamicPowerUps.Select(x => new DynamicPowerUpResolverBase()
                                    {
                                        sourceInstancedItem = otherItem.InstancedItem, 
                                        dynamicPowerUpResolver = x, 
                                        affectedInstancedItem = instancedItem
                                    }));
                                }

                                localPowerUps.AddRange(combination.powerUps);
                            }
                        }
                    }
                }
            }

            // For other items' receive rules, the rule's Match is tested against this item, and
            // the mask is built around the other item.
            foreach (var otherItem in _placedItems)
            {
                if (otherItem != item && otherItem.ItemData.HasCombinationRules)
                {
                    foreach (var combination in otherItem.ItemData.combinationData.rules)
                    {
                        if (combination.effectType == CombinationEffectType.ReceiveEffectFromOtherItems)
                        {
                            if (combination.Match(instancedItem))
                            {
                                GetAffectingGrid(otherItem, combination.mask, bitGrid);
                                if (IsMaskContain(bitGrid, item))
                                {
                                    if (combination.modifyWeapons)
                                    {
                                        itemPowerUps.AddRange(combination.itemPowerUps);
                                        dynamicPowerUpResolvers.AddRange(combination.itemDynamicPowerUps.Select(x => new DynamicPowerUpResolverBase()
                                        {
                                            sourceInstancedItem = otherItem.InstancedItem,
                                            dynamicPowerUpResolver = x, 
                                            affectedInstancedItem = instancedItem
                                        }));
                                    }

                                    localPowerUps.AddRange(combination.powerUps);
                                }
                            }
                        }
                    }
                }
            }

            //Resolve combination effect for dynamic rule

            //first remove if negateAllOtherResolvers is on
            var bNegateAll = false;
            // If any MatchRuleResolver finds a matching item within its mask and has
            // negateAllOtherResolvers set, every resolver gathered from combinations is dropped.
            // Native resolvers are added after this step, so they are kept.
            foreach (var dyResolver in dynamicPowerUpResolvers)
            {
                if (dyResolver.dynamicPowerUpResolver is MatchRuleResolver matchRule)
                {
                    GetAffectingGrid(item, matchRule.matchRule.mask, bitGrid);

                    foreach (var otherItem in _placedItems)
                    {
                        if (otherItem != item && IsMaskContain(bitGrid, otherItem) &&
                            matchRule.matchRule.Match(otherItem.InstancedItem))
                        {
                            if (matchRule.negateAllOtherResolvers)
                            {
                                bNegateAll = true;
                            }
                        }
                    }
                }
            }

            if (bNegateAll)
            {
                dynamicPowerUpResolvers.Clear();
            }

            if (instancedItem.ItemData.nativeResolvers != null)
            {
                foreach (var nativeResolver in instancedItem.ItemData.nativeResolvers)
                {
                    dynamicPowerUpResolvers.Add(new DynamicPowerUpResolverBase()
                    {
                        affectedInstancedItem = instancedItem, 
                        sourceInstancedItem = null, 
                        dynamicPowerUpResolver = nativeResolver
                    });
                }
            }

            // Dynamic tags and tiered damage are rebuilt on every call from the resolvers below,
            // so the old entries are cleared first.
            if (instancedItem.DynamicTags.Count > 0) instancedItem.DynamicTags.Clear();
            if (instancedItem.DynamicTieredDamage.Count > 0) instancedItem.DynamicTieredDamage.Clear();

            // Set-bonus count and effectiveness are summed only from resolvers that return a
            // positive count.
            int numberIncreaseBonus = 0;
            float bonusEffectiveness = 0f;
            foreach (var itemPowerUp in dynamicPowerUpResolvers)
            {
                if (itemPowerUp.dynamicPowerUpResolver is DynamicAddTagResolver
                    dynamicAddTagResolver)
                {
                    var dynamicTag = dynamicAddTagResolver.ResolveDynamicTag();
                    instancedItem.AddDynamicTag(dynamicTag);
                }
                else if (itemPowerUp.dynamicPowerUpResolver is DynamicAddSetBonusResolver
                             dynamicAddSetBonusResolver)
                {
                    var count = dynamicAddSetBonusResolver.ResolveDynamicAddSetBonus(out var bonusEffective,
                        out var tagList);
                    if (count > 0)
                    {
                        numberIncreaseBonus += count;
                        bonusEffectiveness += bonusEffective;
                    }
                }
                else if (itemPowerUp.dynamicPowerUpResolver is DynamicAddTieredDamageResolver tieredDamageResolver)
                {
                    var tieredDamage = tieredDamageResolver.ResolverTieredDamage(itemPowerUp.affectedInstancedItem,
                        itemPowerUp.sourceInstancedItem);
                    instancedItem.AddDynamicTieredDamage(tieredDamage);
                }
            }

            instancedItem.IncreaseSetBonusData = new IncreaseSetBonusData()
            {
                numberIncreaseBonus = numberIncreaseBonus,
                bonusEffectiveness = bonusEffectiveness
            };

            // Reset to a neutral value on every call; it is replaced below only when a tag carries
            // secondary damage.
            instancedItem.DynamicSecondaryDamageData = new DynamicSecondaryDamageData
            {
                itemTag = null,
                impactType = ImpactType.ConvertToNormalDamage,
                dynamicPowerUpResolver = null
            };

            // Each distinct secondary-damage tag adds a power-up equal to its resolver's value
            // times the item's max damage scale. When there are several such tags,
            // DynamicSecondaryDamageData ends up holding the last one.
            if (TagHaveSecondDamage(instancedItem, out var secondaryDamageTag))
            {
                var maxDamageScale = instancedItem.GetMaxDamageScale();
                foreach (var dynamicTagPowerUp in secondaryDamageTag)
                {
                    itemPowerUps.Add(new ItemPowerUp
                    {
                        itemStatID = dynamicTagPowerUp.dynamicSecondaryDamageData.dynamicPowerUpResolver.itemStatID,
                        value = dynamicTagPowerUp.dynamicSecondaryDamageData.dynamicPowerUpResolver.Resolve(
                            instancedItem, null) * maxDamageScale,
                    });
                    instancedItem.DynamicSecondaryDamageData = dynamicTagPowerUp.dynamicSecondaryDamageData;
                    instancedItem.DynamicSecondaryDamageData.itemTag = dynamicTagPowerUp;
                }
            }

            // Runs after all item power-ups are gathered, so converters can read them. Each
            // converter output is appended inside the loop, so a later converter can also read an
            // earlier one's output if the stat IDs line up, which makes resolver order matter.
            foreach (var itemPowerUp in dynamicPowerUpResolvers)
            {
                var dynamicPowerUpResolver = itemPowerUp.dynamicPowerUpResolver;
                //for any power-up type
                if (dynamicPowerUpResolver is DynamicItemStatConverter dynamicItemStatConverter)
                {
                    // A zero secondaryValue skips the converter, so the ratio is never divided by
                    // zero.
                    if (dynamicItemStatConverter.secondaryValue != 0)
                    {
                        var totalSecondaryPowerUp = 0.0f;
                        instancedItem.GetIntrinsicStat(dynamicItemStatConverter.secondaryStatID,
                            out var myIntrinsicStatValue);
                        totalSecondaryPowerUp += myIntrinsicStatValue;

                        var foundPowerUps = itemPowerUps.FindAll(powerUp =>
                            powerUp.itemStatID == dynamicItemStatConverter.secondaryStatID);
                        if (foundPowerUps.Count > 0)
                        {
                            foreach (var foundPowerUp in foundPowerUps)
                            {
                                totalSecondaryPowerUp += foundPowerUp.value;
                            }
                        }

                        // Example: intrinsic 20 plus secondary power-ups of 30 gives 50; with
                        // secondaryValue 10 the ratio is 5, and with value 2 the added power-up is
                        // 10.
                        var ratio = totalSecondaryPowerUp / dynamicItemStatConverter.secondaryValue;

                        itemPowerUps.Add(new ItemPowerUp
                        {
                            itemStatID = dynamicItemStatConverter.itemStatID, 
                            value = ratio * dynamicItemStatConverter.value
                        });
                    }
                }
                else if (dynamicPowerUpResolver is DynamicItemPowerUpInjector dynamicItemPowerUpInjector)
                {
                    //these won't scale with other factors because those already accounted for
                    //this is not dynamic anymore
                    if (!dynamicItemPowerUpInjector.addItemPowerUp)
                    {
                        // With addItemPowerUp off, the injected value goes into the general
                        // Powerup list through GetInjectValue instead of into the item power-ups.
                        var powerUp =
                            dynamicItemPowerUpInjector.GetInjectValue(instancedItem, instancedItem);
                        localPowerUps.Add(new Powerup
                        {
                            powerupStatID = dynamicItemPowerUpInjector.powerupStatID,
                            value = powerUp,
                        });
                    }
                    else
                    {
                        var value =
                            dynamicItemPowerUpInjector.Resolve(instancedItem);
                        itemPowerUps.Add(new ItemPowerUp
                        {
                            itemStatID = dynamicItemPowerUpInjector.itemStatID,
                            value = value
                        });
                    }
                }
            }

            // Power-up lists are merged with MergePowerUps; the resolver list is returned as
            // built, native resolvers included.
            outPowerUps = localPowerUps.MergePowerUps();
            outItemPowerUps = itemPowerUps.MergePowerUps();
            outDynamicPowerups = dynamicPowerUpResolvers;
        }

        /// <summary>
        /// Collects the item's tags flagged haveDynamicSecondaryDamage, each at most once, and
        /// reports whether any were found.
        /// </summary>
        public bool TagHaveSecondDamage(InstancedItem instancedItem, out List<ItemTag> itemTag)
        {
            itemTag = new List<ItemTag>();
            foreach (var tag in instancedItem.ListTag())
            {
                if (tag.haveDynamicSecondaryDamage && !itemTag.Contains(tag)) itemTag.Add(tag);
            }

            return itemTag.Count > 0;
        }

        /// <summary>
        /// Collects each distinct effectEveryFloor value from the item's combination rules,
        /// skipping None.
        /// </summary>
        public void GetEffectEveryFloor(InstancedItem instancedItem,
            out List<EffectEveryFloorType> effectEveryFloorTypes)
        {
            effectEveryFloorTypes = new List<EffectEveryFloorType>();

            foreach (var combination in instancedItem.ItemData.combinationData.rules)
            {
                if (!effectEveryFloorTypes.Contains(combination.effectEveryFloor) &&
                    combination.effectEveryFloor != EffectEveryFloorType.None)
                    effectEveryFloorTypes.Add(combination.effectEveryFloor);
            }
        }

        /// <summary>
        /// Destroys all items, clears the highlight and disposes every slot, then nulls the grid
        /// and clears _initialized so that Initialization runs its setup again. After that it
        /// resets the 3D shop and temporary inventory positions. Providers not yet set are resolved
        /// from CoreLifetimeScope.SharedContainer, and the weapon stat provider is resolved again
        /// on every call.
        /// </summary>
        public void ReInitialize()
        {
            foreach (var placedItem in _placedItems)
            {
                placedItem.DestroySelf();
            }

            _placedItems.Clear();
            InventoryHighlighter.UnlockHighlight();
            InventoryHighlighter.Unhighlight();

            foreach (var gridPos in _grid.AllCells())
            {
                _grid[gridPos].Dispose();
            }

            _grid = null;

            _initialized = false;
            Initialization();

            if(_shopItem3DProvider == null) _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _shopItem3DProvider.ResetPosition();
            
            if(_inventoryTemporary == null) _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _inventoryTemporary.ResetTransformPosition();
            
            _weaponStatProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
            
            if(_characterStatProvider == null) _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
        }

        /// <summary>
        /// Only unlocked cells are stored, so every cell missing from that list is treated as
        /// locked when the data is loaded. Each item writes its own entry through its Serialize.
        /// </summary>
        public SerializableInventoryData Serialize()
        {
            return new SerializableInventoryData
            {
                gridWidth = this.gridWidth,
                gridHeight = this.gridHeight,
                unlockedCells = _grid.AllCellsWhere(x => !x.IsLocked).ToList(),
                items = _placedItems.ConvertAll(x => x.Serialize())
            };
        }

        /// <summary>
        /// Uses the same teardown as ReInitialize, then builds a grid of the saved size in which
        /// every cell is locked unless it is listed in unlockedCells. InitializeSlot must return a
        /// slot here, because IsLocked is set on its result right away.
        /// </summary>
        public void Deserialize(SerializableInventoryData invData)
        {
            foreach (var placedItem in _placedItems)
            {
                placedItem.DestroySelf();
            }

            _placedItems.Clear();
            InventoryHighlighter.UnlockHighlight();
            InventoryHighlighter.Unhighlight();

            foreach (var gridPos in _grid.AllCells())
            {
                _grid[gridPos].Dispose();
            }

            var grid = new Grid<GridSlot>(invData.gridWidth, invData.gridHeight);

            foreach (var gridPos in grid.AllCells())
            {
                grid[gridPos] = InitializeSlot(grid, gridPos.x, gridPos.y);
                grid[gridPos].IsLocked = !invData.unlockedCells.Contains(gridPos);
            }

            // Slots are told the grid and their coordinates only after every slot exists, so no
            // slot sees empty neighbours.
            foreach (var gridPos in grid.AllCells())
            {
                grid[gridPos].UpdateGridData(grid, gridPos.x, gridPos.y, true);
            }

            this._grid = grid;
            this.gridWidth = invData.gridWidth;
            this.gridHeight = invData.gridHeight;

            // The expansion layout is updated before items are placed, so placement sees the new
            // grid.
            if (enableExpansionBehavior)
            {
                expansionBehavior.UpdateLayout();
            }

            // Saved items are rebuilt from this manifest by their item ID and tier.
            var itemMan = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");

            foreach (var item in invData.items)
            {
                var itemData = itemMan.GetItem(item.itemID);
                // Saved entries whose ID is not in the manifest are skipped without error.
                if (itemData != null)
                {
                    var invItem = new InstancedItem(itemData, item.tier);
                    // Items are placed with emit false, and OnGridUpdated is raised once after all
                    // of them are placed.
                    PlaceItem(invItem, item.origin, item.direction, false);
                }
            }

            EmitGridUpdated();
        }

        public virtual bool IsPlayerInventory()
        {
            return false;
        }

        /// <summary>
        /// Serializes the current state with JsonUtility and writes the JSON to the log.
        /// </summary>
        private void TestSerialize()
        {
            var data = Serialize();
            var serializedData = JsonUtility.ToJson(data);
            Debug.Log(serializedData);
        }
    }
}
