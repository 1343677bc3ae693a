using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;

/// <summary>
/// The armory room's 3D grid: it lays out the armory cells, places the armory's items (locked or
/// unlocked) a page at a time, and drives the armory highlighter instead of the inventory one.
/// Placing a bare InstancedItem only reserves its cells, which the screen uses to measure how many
/// items fit on a page.
/// </summary>
public class ArmoryShopGrid : InventoryGrid
{
    [Header("ArmoryShopGrid Properties")]
    [SerializeField] private GameObject cellPrefab;
    [SerializeField] private Transform itemContainerTransform;
    [SerializeField] private ArmoryShopHighlighter armoryShopHighlighter;
    [SerializeField] private string itemLayerName = "Inventory";

    private readonly List<ArmoryPlaceItem> _currentArmoryGridItem = new List<ArmoryPlaceItem>();
    private Plane _raycastPlane = new Plane(Vector3.up, Vector3.zero);

    public ArmoryShopHighlighter ArmoryShopHighlighter => armoryShopHighlighter;

    /// <summary>
    /// The armory items on the grid now, in placing order.
    /// </summary>
    public List<ArmoryPlaceItem> CurrentArmoryGridItem => _currentArmoryGridItem;

    public override Camera ViewCamera => Camera.main;
    public override Transform ItemContainerTransform => itemContainerTransform;

    public override void Initialization()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        _grid = new Grid<GridSlot>(gridWidth, gridHeight, InitializeSlot);
    }

    protected override GridSlot InitializeSlot(Grid<GridSlot> grid, int x, int y)
    {
        var cell = Instantiate(cellPrefab, backgroundContainerTransform);
        cell.name = string.Format("Slot_{0}_{1}", x, y);

        var cellView = cell.GetComponent<ArmoryGridSlotView>();
        cellView.ArmoryShopGrid = this;
        cellView.eventUpdateHighlightCell += armoryShopHighlighter.UpdateHighlightCell;
        cellView.eventUnHighlightCell += armoryShopHighlighter.UnhighlightCell;
        return new GridSlot(grid, x, y, cellView, false, cellSize);
    }

    /// <summary>
    /// Casts onto the horizontal plane through the world origin.
    /// </summary>
    public override bool RaycastScreenPointToWorldPoint(Vector3 screenPt, out Vector3 hitPos)
    {
        var ray = ViewCamera.ScreenPointToRay(screenPt);
        if (_raycastPlane.Raycast(ray, out float distance))
        {
            hitPos = ray.GetPoint(distance);
            return true;
        }

        hitPos = Vector3.zero;
        return false;
    }

    public override bool ConvertScreenPointToGridPosition(Vector3 screenPt, out Vector2Int gridPosition)
    {
        gridPosition = new Vector2Int(-1, -1);
        if (!RaycastScreenPointToWorldPoint(screenPt, out var hitPos))
        {
            return false;
        }

        // The grid lies in the container's local XZ plane.
        var localPt = ItemContainerTransform.InverseTransformPoint(hitPos);
        gridPosition = ConvertLocalPosition(new Vector3(localPt.x, localPt.z));
        return true;
    }

    public override GridPlacedItem InstantiateGridPlacedItem()
    {
        return Instantiate(placedItemPrefab, itemContainerTransform);
    }

    /// <summary>
    /// Places an armory item with its model, its lock look and its tooltip; each covered cell
    /// shows Equipped when the item is unlocked and Occupied otherwise. False when the item does
    /// not fit there.
    /// </summary>
    public bool PlaceItem(ArmoryShopItemData armoryShopItemData, InstancedItem item, Vector2Int placeObjectOrigin, Dir dir)
    {
        if (!IsItemPlaceable(item.ItemData, placeObjectOrigin, dir))
        {
            return false;
        }

        var placedItem = InstantiateGridPlacedItem() as ArmoryPlaceItem;
        if (placedItem == null)
        {
            Debug.LogError("ArmoryShopGrid: the placed item prefab is not an ArmoryPlaceItem");
            return false;
        }

        placedItem.Setup(armoryShopItemData, item.ItemData, item, this, placeObjectOrigin, GetItemPosition(item.ItemData, placeObjectOrigin, dir), dir);
        placedItem.gameObject.name = "Item_" + item.ItemData.name;
        RGUtility.SetLayerRecursively(placedItem.gameObject, LayerMask.NameToLayer(itemLayerName));
        _placedItems.Add(placedItem);
        _currentArmoryGridItem.Add(placedItem);

        var isItemUnlocked = DataManager.Instance.IsItemUnlocked(armoryShopItemData.itemID);
        var gridPositionList = item.ItemData.GetGridPositionList(placeObjectOrigin, dir);
        foreach (var gridPosition in gridPositionList)
        {
            _grid[gridPosition].PlacedArmoryItem(placedItem, isItemUnlocked);
        }

        foreach (var gridPosition in gridPositionList)
        {
            _grid[gridPosition].ConnectGrid(gridPositionList);
        }

        return true;
    }

    /// <summary>
    /// Reserves the item's cells without a model, so the screen can measure how many items fit
    /// on a page before it places the real ones.
    /// </summary>
    public override bool PlaceItem(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit, bool reportItemCountUpdated = true)
    {
        if (!IsItemPlaceable(item.ItemData, placeObjectOrigin, dir))
        {
            return false;
        }

        var placedItem = InstantiateGridPlacedItem();
        placedItem.SetData(item.ItemData, item, this, placeObjectOrigin, GetItemPosition(item.ItemData, placeObjectOrigin, dir), dir);
        placedItem.gameObject.name = "Reserved_" + item.ItemData.name;
        _placedItems.Add(placedItem);

        foreach (var gridPosition in item.ItemData.GetGridPositionList(placeObjectOrigin, dir))
        {
            _grid[gridPosition].PlacedItem = placedItem;
        }

        if (emit)
        {
            EmitGridUpdated();
        }

        return true;
    }

    /// <summary>
    /// Removes the item from the grid and the armory list; the armory highlighter, not the
    /// inventory one, is cleared.
    /// </summary>
    public override void RemoveItem(GridPlacedItem placedItem)
    {
        if (ContainsItem(placedItem))
        {
            placedItem.DestroySelf();

            foreach (var gridPosition in placedItem.GetGridPositionList())
            {
                if (_grid.Contains(gridPosition))
                {
                    _grid[gridPosition].ClearPlacedItem();
                }
            }

            _placedItems.Remove(placedItem);
            if (placedItem is ArmoryPlaceItem armoryPlaceItem)
            {
                _currentArmoryGridItem.Remove(armoryPlaceItem);
            }

            armoryShopHighlighter.Unhighlight();
        }

        EmitGridUpdated();
    }

    /// <summary>
    /// True with the first free cell (unlocked and empty) in grid order; false with (-1, -1)
    /// when every cell is taken.
    /// </summary>
    public bool HaveFreeGridPosition(out Vector2Int gridPosition)
    {
        foreach (var position in _grid.AllCells())
        {
            if (!_grid[position].IsLocked && !_grid[position].HasPlacedItem)
            {
                gridPosition = position;
                return true;
            }
        }

        gridPosition = new Vector2Int(-1, -1);
        return false;
    }

    /// <summary>
    /// Local position of an item's pivot: its origin cell moved by the facing's rotation offset.
    /// </summary>
    private Vector3 GetItemPosition(InventoryItemData itemData, Vector2Int origin, Dir dir)
    {
        var rotationOffset = itemData.GetRotationOffset(dir);
        return GetRelativePosition(origin.x, origin.y) + new Vector3(rotationOffset.x, rotationOffset.y) * CellSize;
    }
}
