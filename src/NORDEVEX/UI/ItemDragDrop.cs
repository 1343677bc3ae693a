/*
 * Lets a placed grid item be dragged only when the drag starts on one of the grid cells the item
 * occupies. Pointer enter and exit track hovering, and each pointer move maps the pointer to a
 * grid cell and sets canDrag. The begin-drag and end-drag handlers read canDrag to start and stop
 * the drag through the shared drag-drop manager, and to lock or unlock the item's tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using VContainer;

namespace NORDEVEX.UI
{
	using System;
	public class ItemDragDrop : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerMoveHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private GridPlacedItem placedItem;

		/// <summary>
		/// Set by the enter and exit handlers. canDrag is only recomputed while this is true, and
		/// the exit handler does not reset canDrag.
		/// </summary>
		private bool onPointerEnter;

		private bool canDrag;

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			this.onPointerEnter = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.onPointerEnter = false;
		}

		public void OnPointerMove(PointerEventData eventData)
        {
			// Overwrites the serialized placedItem with this object's own component on every
			// pointer move.
			this.placedItem = this.gameObject.GetComponent<GridPlacedItem>();
			if (this.onPointerEnter)
			{
				Vector2 vector;
				// Converts the screen point into the item container's local space and then into a
				// grid cell. canDrag is true only when that cell is in the item's list of occupied
				// cells.
				RectTransformUtility.ScreenPointToLocalPointInRectangle(this.placedItem.InventoryGrid.ItemContainer, eventData.position, this.placedItem.InventoryGrid.CanvasCamera, out vector);
				Vector2Int vector2Int = this.placedItem.InventoryGrid.ConvertLocalPosition(vector);

				if (this.placedItem.GetGridPositionList().Contains(vector2Int))
				{
					this.canDrag = true;
				}
				else
				{
					this.canDrag = false;
				}
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (this.canDrag)
			{
				// Turning off raycast blocking lets pointer events reach whatever lies beneath the
				// dragged item. OnEndDrag turns it back on whether or not the drag started.
				this.canvasGroup.blocksRaycasts = false;
				NORDEVEX.InventoryDragDropManager.Instance.StartedDragging(this.placedItem.InventoryGrid, this.placedItem, null);
				var inventoryTooltip = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.UI.IInventoryTooltipManager>();
				inventoryTooltip.ResolveTooltip(this.placedItem.ItemData).Hide(false);
				inventoryTooltip.LockTooltip(placedItem, true);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			this.canvasGroup.blocksRaycasts = true;
			if (this.canDrag)
			{
				NORDEVEX.InventoryDragDropManager.Instance.StoppedDragging(this.placedItem.InventoryGrid, this.placedItem, false, out _, out _, true, false);
			}
			else
			{
				NORDEVEX.InventoryDragDropManager.Instance.StoppedDragging(this.placedItem.InventoryGrid, this.placedItem, true, out _, out _, true, false);
			}
			var inventoryTooltip = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.UI.IInventoryTooltipManager>();
			inventoryTooltip.LockTooltip (placedItem, false);
		}

		public void OnDrag(PointerEventData eventData)
		{
		}
	}
}
