/*
 * Handles mouse input on an item placed in the armory grid, routing hover and click through a
 * tooltip manager resolved from the core container. Enter and over refresh the grid highlighter
 * and, unless the manager's lock flag is set, make this item the current data and show its
 * tooltip. Exit clears the highlight and hides the tooltip. Mouse down sets the lock, so later
 * hover events keep the clicked item. Public wrappers let the slot view show or hide this
 * controller's tooltip.
 */
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class ArmoryGridItemController : GridItemController
    {
        /// <summary>
        /// Write-only; it only feeds the inherited originTransform field.
        /// </summary>
        public Transform SetOriginTransform
        {
            set => originTransform = value;
        }

        /// <summary>
        /// In this class only the exit hide and the hover-driven delayed show read this flag; enter
        /// and mouse down show the tooltip without checking it.
        /// </summary>
        public bool EnableTooltips
        {
            set => enableTooltips = value;
        }

        private IArmoryRoomTooltipManager _armoryRoomTooltipManager;

        protected override void Awake()
        {
            base.Awake();
            // The manager comes from the static shared container, so it must be registered before
            // this Awake runs.
            _armoryRoomTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
            // The delay is copied once here, so later changes to DelayShow do not reach an
            // existing controller.
            m_Delay = _armoryRoomTooltipManager.DelayShow;
        }

        protected override void OnMouseEnter()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }

            if (!_armoryRoomTooltipManager.LockTooltip)
            {
                // While locked, the current item stays whatever was clicked, even as the pointer
                // passes over other items.
                _armoryRoomTooltipManager.CurrentItemData = transform.GetComponentInParent<ArmoryPlaceItem>();
            }

            // The as-cast yields null for grids that are not armory shop grids, and those get no
            // highlight.
            ArmoryShopGrid armoryShopGrid = PlacedItem.InventoryGrid as ArmoryShopGrid;
            if (armoryShopGrid != null)
            {
                armoryShopGrid.ArmoryShopHighlighter.UpdateHighlight(PlacedItem);
            }

            // Both pointer flags are set before the lock check, so the manager tracks the hover
            // even while the tooltip is locked.
            onPointerEnter = true;
            _armoryRoomTooltipManager.MouseEnter = true;
            if (_armoryRoomTooltipManager.LockTooltip)
            {
                return;
            }

            EventInternalShowTooltip();
        }

        protected override void OnMouseExit()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }

            ArmoryShopGrid armoryShopGrid = PlacedItem.InventoryGrid as ArmoryShopGrid;
            if (armoryShopGrid != null)
            {
                armoryShopGrid.ArmoryShopHighlighter.Unhighlight();
            }

            onPointerEnter = false;
            _armoryRoomTooltipManager.MouseEnter = false;
            if (_armoryRoomTooltipManager.LockTooltip)
            {
                return;
            }

            if (enableTooltips)
            {
                InternalHideTooltip();
            }
        }

        public void HideTooltipInternal()
        {
            InternalHideTooltip();
        }

        /// <summary>
        /// Empty overrides that do not call base, so the base class's release and drag handling
        /// never runs for armory items.
        /// </summary>
        protected override void OnMouseUp()
        {
        }

        protected override void OnMouseDrag()
        {
        }

        protected override void OnMouseOver()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }

            // The item's first occupied cell is the point passed to HitTestGridPosition; the list
            // must hold at least one entry.
            Vector2Int gridPosition = PlacedItem.GetGridPositionListFast()[0];
            ArmoryShopGrid armoryShopGrid = PlacedItem.InventoryGrid as ArmoryShopGrid;
            if (armoryShopGrid != null)
            {
                armoryShopGrid.ArmoryShopHighlighter.UpdateHighlight(PlacedItem);
            }

            if (_armoryRoomTooltipManager.LockTooltip)
            {
                return;
            }

            if (onPointerEnter && enableTooltips)
            {
                if (PlacedItem.HitTestGridPosition(gridPosition))
                {
                    // Started by name, so a DelayedShow coroutine method must exist on this
                    // component.
                    StartCoroutine("DelayedShow");
                }
                else
                {
                    InternalHideTooltip();
                }
            }
        }

        public void ShowTooltipDelayShow()
        {
            StartCoroutine("DelayedShow");
        }

        public void SetInternalHideTooltip()
        {
            InternalHideTooltip();
        }

        protected override void OnMouseDown()
        {
            // Unlike the hover handlers, clicking has no gameplay-state check; it locks first so
            // the following show is not undone by hover events.
            _armoryRoomTooltipManager.LockTooltip = true;
            _armoryRoomTooltipManager.CurrentItemData = transform.GetComponentInParent<ArmoryPlaceItem>();
            EventInternalShowTooltip();
            ArmoryShopGrid armoryShopGrid = PlacedItem.InventoryGrid as ArmoryShopGrid;
            if (armoryShopGrid != null)
            {
                armoryShopGrid.ArmoryShopHighlighter.UpdateHighlight(PlacedItem);
            }
        }
    }
}
