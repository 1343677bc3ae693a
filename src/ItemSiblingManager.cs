/*
 * On each pointer move over the inventory grid, finds the cell under the pointer and moves the
 * item placed there to the end of its siblings, so it renders above the other items.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

using NORDEVEX;
using NORDEVEX.UI;

public class ItemSiblingManager : MonoBehaviour, IPointerMoveHandler
{
    private InventoryGrid inventoryGrid;

    private void Start()
    {
        inventoryGrid = GetComponent<InventoryGrid>();
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        Grid<GridSlot> grid = inventoryGrid.GetGrid();
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            inventoryGrid.ItemContainer,
            eventData.position,
            inventoryGrid.CanvasCamera,
            out Vector2 mousePosition);
        Vector2Int mousePositionGrid = inventoryGrid.ConvertLocalPosition(mousePosition);

        // Positions outside the grid are skipped before the grid is indexed.
        if (grid.Contains(mousePositionGrid))
        {
            if (grid[mousePositionGrid].HasPlacedItem)
            {
                grid[mousePositionGrid].PlacedItem.transform.SetAsLastSibling();
            }
        }
    }
}
