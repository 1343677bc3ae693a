/*
 * A 3D InventoryGrid whose slots lie on the item container's horizontal plane. Initialization
 * builds the slot grid once, sizing it from the current character's starting mask in GrowFromMask
 * mode, and wires each slot view's highlight events to the highlighter. Screen points reach grid
 * cells by raycasting onto the world plane y = 0 and converting the hit into the container's local
 * x and z. PlaceItem instantiates the placed item, writes it into every covered cell and reports
 * ownership counts to the unlock status provider. Update mirrors the highlighter's current item by
 * toggling highlight on placed items.
 */
using NORDEVEX.Collector;
using NORDEVEX.UI;
using MoreMountains.Feedbacks;
using System.Linq;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class SuperInventoryGrid : InventoryGrid
    {
        /// <summary>
        /// cell3dPrefab is the slot prefab; slot creation reads its GridSlotView3D component to
        /// hook up highlight events.
        /// </summary>
        [Header("SuperInventoryGrid Properties")]
        [SerializeField] protected GameObject cell3dPrefab;
        [SerializeField] protected Transform itemContainerTransform;
        [SerializeField] Transform uiContainerTransform;
        [SerializeField] protected InventoryHighlighter inventoryHighlighter;
        [SerializeField] PlacementGhosting placementGhosting;

        [SerializeField] GameObject unlockFxPrefab;

        [SerializeField] Camera _canvasCamera;

        /// <summary>
        /// Layer name applied recursively to every placed item object.
        /// </summary>
        [SerializeField] protected string itemLayerName = "Inventory";

        /// <summary>
        /// When this is null, cells receive no tier styling on placement or refresh.
        /// </summary>
        [SerializeField] protected ColorSchemeCollection colorScheme;

        [Header("Scale %")]
        [Range(0, 100)]
        [SerializeField] float scaleValue;

        protected IGameStateProvider _gameStateProvider;
        protected IUnlockStatusProvider _collectorManager;

        /// <summary>
        /// The placed item last seen as highlighted; Update compares it with the highlighter's
        /// current item to detect changes.
        /// </summary>
        protected GridPlacedItem _currentActivePlacedItem;
        /// <summary>
        /// Set when growMode is GrowFromMask, so that the grid size comes from the mask instead of
        /// gridWidth and gridHeight.
        /// </summary>
        protected bool _useMaskSizeAsStartSize = false;

        /// <summary>
        /// Horizontal plane through the world origin that screen rays are cast against.
        /// </summary>
        protected Plane _raycastPlane = new Plane(Vector3.up, Vector3.zero);

        public override Camera ViewCamera => Camera.main;
        public override Camera CanvasCamera => _canvasCamera;
        public override Transform ItemContainerTransform => itemContainerTransform;
        public override Transform UIContainerTransform => uiContainerTransform;
        /// <summary>
        /// Every read of this property calls Initialization on the highlighter before returning it.
        /// </summary>
        public override IInventoryHighlighter InventoryHighlighter
        {
            get
            {
                inventoryHighlighter.Initialization();
                return inventoryHighlighter;
            }
        }

        public override IPlacementGhosting PlacementGhosting => placementGhosting;

        /// <summary>
        /// Returns false with hitPos set to zero when Plane.Raycast fails, as it does for a ray
        /// parallel to the plane or pointing away from it.
        /// </summary>
        public override bool RaycastScreenPointToWorldPoint(Vector3 screenPt, out Vector3 hitPos)
        {
            Ray ray = ViewCamera.ScreenPointToRay(screenPt);

            if (_raycastPlane.Raycast(ray, out float distance))
            {
                hitPos = ray.GetPoint(distance);
                return true;
            }
            else
            {
                hitPos = Vector3.zero;
                return false;
            }
        }

        /// <summary>
        /// gridPosition stays (-1, -1) when the raycast misses. The local z is passed as the y of
        /// the 2D position, because the grid lies in the container's x-z plane.
        /// </summary>
        public override bool ConvertScreenPointToGridPosition(Vector3 screenPt, out Vector2Int gridPosition)
        {
            gridPosition = new Vector2Int(-1, -1);

            if (!RaycastScreenPointToWorldPoint(screenPt, out Vector3 hitPos))
            {
                return false;
            }

            Vector3 localPt = ItemContainerTransform.InverseTransformPoint(hitPos);

            gridPosition = ConvertLocalPosition(new Vector3(localPt.x, localPt.z));

            return true;
        }

        /// <summary>
        /// Called from Awake. _initialized is set first, so later calls return at once.
        /// </summary>
        public override void Initialization()
        {
            if (_initialized)
                return;

            _initialized = true;

            if (growMode == InventoryGrowMode.GrowFromMask)
            {
                _useMaskSizeAsStartSize = true;
            }

            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _collectorManager = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();

            var mask = _gameStateProvider.CurrentCharacterData.startingInventoryMask;
            var maskStartOffset = Vector2Int.zero;

            // Adds a one-cell border on each side: a 4x3 mask gives a 6x5 grid, and the offset
            // (-1, -1) maps grid cell (1,1) to mask cell (0,0).
            if (_useMaskSizeAsStartSize)
            {
                gridWidth = mask.mask.GetLength(0) + 2;
                gridHeight = mask.mask.GetLength(1) + 2;
                maskStartOffset = new Vector2Int(-1, -1);
            }

            _grid = new Grid<GridSlot>(gridWidth, gridHeight, (grid, x, y) =>
            {
                // A cell is outside the mask when its shifted coordinates fall off the array or
                // the mask entry is false. The y index is flipped, so with a mask height of 3,
                // grid row 0 reads mask row 2.
                bool IsCellOutsideMask(int x, int y)
                {
                    x += maskStartOffset.x;
                    y += maskStartOffset.y;

                    int width = mask.mask.GetLength(0);
                    int height = mask.mask.GetLength(1);

                    if (x < 0 || x >= width || y < 0 || y >= height || !mask.mask[x, height - y - 1])
                    {
                        return true;
                    }

                    return false;
                }
                GameObject ui = InstantiateSlotUI();

                GridSlotView3D cellView3D = ui.GetComponent<GridSlotView3D>();
                // Subscribes through the field rather than the property, so building slots does
                // not run the highlighter's Initialization.
                cellView3D.eventUpdateHighlightCell += inventoryHighlighter.UpdateHighlightCell;
                cellView3D.eventUnHighlightCell += inventoryHighlighter.UnhighlightCell;
                ui.gameObject.name = string.Format("Slot_{0}_{1}", x, y);
                // Passed to GridSlot as given: true only for a player inventory cell outside the
                // mask, so every other inventory type gets false.
                bool isActive = inventoryType == InventoryGridType.PlayerInventory && IsCellOutsideMask(x, y);
                return new GridSlot(grid, x, y, cellView3D, isActive, cellSize);
            });

            if (enableExpansionBehavior)
            {
                expansionBehavior.Initialization();
            }
        }

        /// <summary>
        /// Virtual so derived grids can supply a different slot object; the default parents it
        /// under backgroundContainerTransform.
        /// </summary>
        protected virtual GameObject InstantiateSlotUI()
        {
            return Instantiate(cell3dPrefab, backgroundContainerTransform);
        }

        /// <summary>
        /// Builds a slot like the lambda in Initialization but skips the mask test, so isActive
        /// depends only on the inventory type.
        /// </summary>
        protected override GridSlot InitializeSlot(Grid<GridSlot> grid, int x, int y)
        {
            GameObject cell = Instantiate(cell3dPrefab, backgroundContainerTransform);
            GridSlotView3D cellView = cell.GetComponent<GridSlotView3D>();

            cellView.eventUpdateHighlightCell += inventoryHighlighter.UpdateHighlightCell;
            cellView.eventUnHighlightCell += inventoryHighlighter.UnhighlightCell;
            cell.gameObject.name = string.Format("Slot_{0}_{1}", x, y);
            bool isActive = inventoryType == InventoryGridType.PlayerInventory;
            return new GridSlot(grid, x, y, cellView, isActive, cellSize);
        }

        protected override void Awake()
        {
            Initialization();
        }

        /// <summary>
        /// Returns false with no side effects when the item does not fit. Otherwise the item is
        /// positioned at its origin cell plus the rotation offset scaled by CellSize, added to
        /// _placedItems and written into each covered cell. When emit is true, the change is
        /// announced through EmitGridUpdated.
        /// </summary>
        public override bool PlaceItem(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit, bool reportItemCountUpdated = true)
        {
            if (!IsItemPlaceable(item.ItemData, placeObjectOrigin, dir))
                return false;

            var gridPositionList = item.ItemData.GetGridPositionList(placeObjectOrigin, dir);
            Vector2Int rotationOffset = item.ItemData.GetRotationOffset(dir);
            Vector3 pos = GetRelativePosition(placeObjectOrigin.x, placeObjectOrigin.y) + new Vector3(rotationOffset.x, rotationOffset.y) * CellSize;

            var placedItem = InstantiateGridPlacedItem();
            placedItem.Setup(item.ItemData, item, this, placeObjectOrigin, pos, dir);
            placedItem.gameObject.name = "Item_" + item.ItemData.name;
            SetUpPlacedItem(placedItem);
            // The item is added before the events are sent, so the counts below include it.
            _placedItems.Add(placedItem);

            if (reportItemCountUpdated)
            {
                // Example: with two non-weapon items already placed, placing a third sends OwnItem
                // with value 3. Weapons are left out of this count and trigger the tag events
                // instead.
                if (!(item.ItemData is InventoryWeaponData))
                {
                    _collectorManager.ProcessEvent(new CollectorEvent
                    {
                        eventType = CollectorEventType.OwnItem,
                        value = _placedItems.Count((placedItem) => !(placedItem.ItemData is InventoryWeaponData))
                    });
                }

                // The per-ID count is sent for every item, weapon or not.
                _collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.OwnItemByItemId,
                    value = GetNumberOfItemsWithId(item.ItemData.ItemID),
                    itemID = item.ItemData.ItemID
                });

                if ((item.ItemData is InventoryWeaponData))
                {
                    EmitWeaponWithTagEvent(placedItem, false);
                }
            }

            RGUtility.SetLayerRecursively(placedItem.gameObject, LayerMask.NameToLayer(itemLayerName));

            // The first pass stores the item in every covered cell. ConnectGrid runs in a second
            // pass, so each call happens after all cells of the footprint hold the item.
            for (int i = 0; i < gridPositionList.Count; i++)
            {
                if (colorScheme != null)
                {
                    _grid[gridPositionList[i]].UpdateTierStyle(colorScheme.cellSchemes, item.Rarity, false);
                }
                _grid[gridPositionList[i]].PlacedItem = placedItem;
            }

            for (int i = 0; i < gridPositionList.Count; i++)
            {
                _grid[gridPositionList[i]].ConnectGrid(gridPositionList);
            }

            if (emit)
            {
                EmitGridUpdated();
            }

            return true;
        }

        /// <summary>
        /// Empty hook, called after Setup and naming and before the item joins _placedItems.
        /// </summary>
        public virtual void SetUpPlacedItem(GridPlacedItem placedItem)
        {

        }

        public override GridPlacedItem InstantiateGridPlacedItem()
        {
            return Instantiate(placedItemPrefab, itemContainerTransform);
        }

        /// <summary>
        /// For each tag and then each meta tag, reports the count of weapons with that tag at the
        /// item's rarity. Unless onlyEmitWithRarityEvent is set, it also reports the count with
        /// that tag at any rarity. Meta tags are sent in the same itemTag field.
        /// </summary>
        void EmitWeaponWithTagEvent(GridPlacedItem updatedItem, bool onlyEmitWithRarityEvent)
        {
            foreach (ItemTag tag in updatedItem.ItemData.tags)
            {
                _collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.OwnWeaponWithTagAndRarity,
                    value = GetWeaponsCountOfTag(tag, updatedItem.InstancedItem.Rarity),
                    itemTag = tag,
                    itemRarity = updatedItem.InstancedItem.Rarity,
                });

                if (!onlyEmitWithRarityEvent)
                {
                    _collectorManager.ProcessEvent(new CollectorEvent
                    {
                        eventType = CollectorEventType.OwnWeaponWithTag,
                        value = GetWeaponsCountOfTag(tag),
                        itemTag = tag,
                    });
                }
            }

            foreach (ItemTag metaTag in updatedItem.ItemData.metaTags)
            {
                _collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.OwnWeaponWithTagAndRarity,
                    value = GetWeaponsCountOfMetaTag(metaTag, updatedItem.InstancedItem.Rarity),
                    itemTag = metaTag,
                    itemRarity = updatedItem.InstancedItem.Rarity,
                });

                if (!onlyEmitWithRarityEvent)
                {
                    _collectorManager.ProcessEvent(new CollectorEvent
                    {
                        eventType = CollectorEventType.OwnWeaponWithTag,
                        value = GetWeaponsCountOfMetaTag(metaTag),
                        itemTag = metaTag,
                    });
                }
            }
        }

        /// <summary>
        /// Recomputes the position with the same formula as PlaceItem and restyles covered cells
        /// with the last UpdateTierStyle argument set to true. It then sends only the
        /// rarity-specific tag events, for weapon and non-weapon items alike.
        /// </summary>
        public override void RefreshPlacedItem(GridPlacedItem item)
        {
            Vector2Int rotationOffset = item.ItemData.GetRotationOffset(item.Direction);
            Vector3 pos = GetRelativePosition(item.GridOrigin.x, item.GridOrigin.y) + new Vector3(rotationOffset.x, rotationOffset.y) * CellSize;
            item.UpdateTransform(pos);

            foreach (var relativePosition in item.GetGridPositionList())
            {
                // As in PlaceItem, the tier style is applied only when a color scheme is assigned.
                if (colorScheme != null)
                {
                    _grid[relativePosition].UpdateTierStyle(colorScheme.cellSchemes, item.InstancedItem.Rarity, true);
                }
            }

            EmitWeaponWithTagEvent(item, true);
        }

        /// <summary>
        /// After the base handling, spawns the unlock effect under the UI container at the cell's
        /// local position and plays its MMF_Player feedbacks; the prefab must carry an MMF_Player.
        /// </summary>
        protected override void OnCellUnlocked(Vector2Int gridPosition)
        {
            base.OnCellUnlocked(gridPosition);

            GameObject gameObject = Instantiate(unlockFxPrefab, uiContainerTransform);

            gameObject.transform.localPosition = LocalPositionForCell(gridPosition);

            var plD = gameObject.GetComponent<MMF_Player>();

            plD.Initialization();

            plD.PlayFeedbacks();
        }

        /// <summary>
        /// The box spans the grid in local x and z from the container origin, with zero height.
        /// Example: 6x5 cells of size 1 give a local center of (3, 0, 2.5). The center and size are
        /// then transformed to world space, so the container's scale applies.
        /// </summary>
        public override Bounds CalculateBounds()
        {
            Vector3 localPos = Vector3.zero + new Vector3(
                0,
                0,
                0
            );

            Vector3 scale = new Vector3(gridWidth * cellSize, 0, gridHeight * cellSize);

            Vector3 localCenter = localPos + scale * 0.5f;

            Vector3 worldCenter = ItemContainerTransform.TransformPoint(localCenter);

            Vector3 worldScale = ItemContainerTransform.TransformVector(scale);

            return new Bounds(worldCenter, worldScale);
        }

        /// <summary>
        /// Draws the bounds center and box in red; 0.1 is added to the height so the flat box stays
        /// visible.
        /// </summary>
        void OnDrawGizmos()
        {
            Bounds bounds = CalculateBounds();

            Gizmos.color = Color.red;

            Gizmos.DrawWireSphere(bounds.center, 0.1f);

            Gizmos.DrawWireCube(bounds.center, bounds.size + new Vector3(0, 0.1f, 0));
        }

        /// <summary>
        /// When the highlighter's item changes, the old item gets OnHighlightDisabled before the
        /// new one gets OnHightlightActivated. A null on either side is skipped.
        /// </summary>
        protected override void Update()
        {
            GridPlacedItem newHighlightItem = inventoryHighlighter.CurrentHighlightedItem;

            if (_currentActivePlacedItem != newHighlightItem)
            {
                if (_currentActivePlacedItem != null)
                {
                    _currentActivePlacedItem.OnHighlightDisabled();
                }

                _currentActivePlacedItem = newHighlightItem;

                if (_currentActivePlacedItem != null)
                {
                    _currentActivePlacedItem.OnHightlightActivated();
                }
            }
        }

        /// <summary>
        /// Shrinks the current scale by the given fraction, so repeated calls compound: 0.2 applied
        /// to scale 1 gives 0.8, then 0.64.
        /// </summary>
        public override void ScaleInventoryGrid(float value)
        {
            transform.localScale -= transform.localScale * value;
        }

        /// <summary>
        /// Returns true regardless of inventoryType.
        /// </summary>
        public override bool IsPlayerInventory()
        {
            return true;
        }
    }
}
