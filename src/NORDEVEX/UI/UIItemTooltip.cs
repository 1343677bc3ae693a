/*
 * Shows and hides the tooltip of a UI grid item or shop card on the same GameObject, in response
 * to pointer events. Entering starts the delayed show and leaving hides it and cancels the delay.
 * While the pointer moves over a GridPlacedItem, the tooltip is hidden whenever the pointed grid
 * cell is not one of the item's positions.
 */
namespace NORDEVEX.UI;

using NORDEVEX;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIItemTooltip : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler
{
    bool _isTooltipShown;

    [SerializeField] [Tooltip("How long of a delay to expect before showing the tooltip.")] [Range(0, 10)]
    float m_Delay;

    /// <summary>
    /// Lets OnPointerMove act only between enter and exit.
    /// </summary>
    bool onPointerEnter;

    GridPlacedItem placedItem;
    IInventoryManager _inventoryManager;
    UIShopCardItem cardItem;

    protected override void Start()
    {
        // Either component may be missing; OnTooltip forwards to whichever ones exist.
        placedItem = GetComponent<GridPlacedItem>();
        cardItem = GetComponent<UIShopCardItem>();
        if (cardItem)
        {
            cardItem.OnInternalHideTooltip += InternalHideTooltip;
            cardItem.OnInternalShowTooltip += EventInternalShowTooltip;
        }

        _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
    }

    public virtual void OnTooltip(bool show)
    {
        if (placedItem)
        {
            placedItem.ShowTooltip(show);
        }

        if (cardItem)
        {
            cardItem.ShowTooltip(show);
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        onPointerEnter = true;

        if (enabled && IsActive())
        {
            EventInternalShowTooltip();
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        onPointerEnter = false;

        InternalHideTooltip();
    }

    protected System.Collections.IEnumerator DelayedShow()
    {
        yield return new WaitForSeconds(m_Delay);
        InternalShowTooltip();
    }

    protected void InternalShowTooltip()
    {
        if (_isTooltipShown)
            return;

        _isTooltipShown = true;
        OnTooltip(true);
    }

    protected void InternalHideTooltip()
    {
        StopCoroutine("DelayedShow");

        if (!_isTooltipShown)
            return;

        _isTooltipShown = false;
        OnTooltip(false);
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        if (onPointerEnter)
        {
            if (placedItem)
            {
                // Converts the screen point to the item container's local space and then to a grid
                // cell, and compares that cell with the cells the item occupies.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(placedItem.InventoryGrid.ItemContainer, eventData.position, placedItem.InventoryGrid.CanvasCamera, out var pos);
                var posGrid = placedItem.InventoryGrid.ConvertLocalPosition(pos);
                var convertPosition = posGrid;
                if (!placedItem.GetGridPositionList().Contains(convertPosition))
                {
                    InternalHideTooltip();
                    return;
                }

                // Every move event over an occupied cell starts another DelayedShow; the
                // _isTooltipShown check keeps the tooltip from being shown twice.
                StartCoroutine("DelayedShow");
            }

            if (cardItem)
            {
                StartCoroutine("DelayedShow");
            }
        }
    }

    public void EventInternalShowTooltip()
    {
        // With m_Delay left at 0, the tooltip appears immediately.
        if (m_Delay > 0)
        {
            StartCoroutine("DelayedShow");
        }
        else
        {
            InternalShowTooltip();
        }
    }
}
