/*
 * Turns a placed item's highlight frames on only while the pointer is over a cell the item
 * occupies. Each pointer move fetches the GridPlacedItem from the same object, converts the
 * pointer to a grid cell, then selects or deselects. Exit deselects.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using NORDEVEX;
using NORDEVEX.UI;


public class UIHighlightFrame : MonoBehaviour, IPointerMoveHandler, IPointerEnterHandler, IPointerExitHandler
{
    private GridPlacedItem placedItem;
    /// <summary>
    /// Set by entering; moves before the first enter only cache placedItem.
    /// </summary>
    private bool onPointerEnter;

    public void OnSelect(BaseEventData eventData)
    {
        // While dragging, frames are not turned on, but OnDeselect still turns them off.
        if (!InventoryDragDropManager.Instance.IsDragging)
        {
            var placedItemFrame = placedItem.GetHighlightList();
            for (int i = 0; i < placedItemFrame.Count; i++)
            {
                placedItemFrame[i].ActiveFrame(true);
            }
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        var placedItemFrame = placedItem.GetHighlightList();
        for (int i = 0; i < placedItemFrame.Count; i++)
        {
            placedItemFrame[i].ActiveFrame(false);
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        this.onPointerEnter = true;
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        // OnDeselect reads placedItem, which is first set by OnPointerMove, so an exit with no
        // earlier move has nothing to turn off.
        if (placedItem == null)
        {
            return;
        }
        OnDeselect(eventData);
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        placedItem = GetComponent<GridPlacedItem>();
        if (onPointerEnter)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                placedItem.InventoryGrid.ItemContainer,
                eventData.position,
                placedItem.InventoryGrid.CanvasCamera,
                out Vector2 mousePosition);
            Vector2Int mousePositionGrid = placedItem.InventoryGrid.ConvertLocalPosition(mousePosition);

            // Testing occupied cells rather than the item's rectangle means the empty parts of a
            // non-rectangular shape count as outside.
            if (placedItem.GetGridPositionList().Contains(mousePositionGrid))
            {
                OnSelect(eventData);
            }
            else
            {
                OnDeselect(eventData);
            }
        }
    }
}
