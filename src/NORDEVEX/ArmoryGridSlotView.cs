/*
 * Draws one cell of the armory shop grid and relays pointer events on that cell to the shared
 * tooltip manager and the grid's highlighter. SetState writes colours, a background texture and an
 * inner-shape toggle into a material property block for each slot state. The hover handlers look
 * up the item at this cell through the assigned grid and drive the tooltip through whichever item
 * controller the manager holds. They return early when that controller is null or the tooltip is
 * locked. A click locks the tooltip, pins the item under the cell, plays a UI sound and refreshes
 * the tooltip. ArmoryShopGrid must be assigned before any pointer event, because the handlers
 * dereference it without a check.
 */
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class ArmoryGridSlotView : GridSlotView3D
    {
        /// <summary>
        /// Outer and inner colours used only by the ArmoryItemUnlocked state.
        /// </summary>
        [SerializeField]
        private Color colorItemUnlocked;

        [SerializeField]
        private Color colorItemUnlockedInner;

        private IArmoryRoomTooltipManager _armoryRoomTooltipManager;
        private IArmoryRoomManagementScreen _armoryRoomManagementScreen;
        private ISoundPlayer _soundPlayer;
        /// <summary>
        /// Assigned through the write-only ArmoryShopGrid property.
        /// </summary>
        private ArmoryShopGrid _armoryShopGrid;

        public ArmoryShopGrid ArmoryShopGrid
        {
            set => _armoryShopGrid = value;
        }

        /// <summary>
        /// All three services come from the static shared container, so none of the handlers work
        /// before Awake has run.
        /// </summary>
        private void Awake()
        {
            _armoryRoomTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
            _armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        }

        /// <summary>
        /// The property block keeps earlier values, so states that set the inner-shape flag to 0
        /// leave ColorInnerID as the last Used or ArmoryItemUnlocked case wrote it. Unlisted states
        /// leave the block unchanged.
        /// </summary>
        public override void SetState(SlotState state)
        {
            switch (state)
            {
                case SlotState.Free:
                    _mpb.SetColor(ColorID, colorFree);
                    _mpb.SetTexture(BackgroundTexID, textureBackgroundNormal);
                    _mpb.SetFloat(EnableInnerShapeID, 0.0f);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
                case SlotState.Locked:
                    _mpb.SetColor(ColorID, colorLocked);
                    _mpb.SetTexture(BackgroundTexID, textureBackgroundLocked);
                    _mpb.SetFloat(EnableInnerShapeID, 0f);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
                case SlotState.Used:
                    _mpb.SetColor(ColorID, colorUsed);
                    _mpb.SetColor(ColorInnerID, colorInner);
                    _mpb.SetTexture(BackgroundTexID, textureBackgroundNormal);
                    _mpb.SetFloat(EnableInnerShapeID, 1.0f);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
                case SlotState.TemporaryHighlight:
                    _mpb.SetColor(ColorID, colorTemporaryHighlight);
                    _mpb.SetTexture(BackgroundTexID, textureBackgroundNormal);
                    _mpb.SetFloat(EnableInnerShapeID, 0.0f);
                    // Only this case checks the renderer, so it can run when the renderer is
                    // missing or destroyed.
                    if (_meshRenderer)
                    {
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }

                    break;
                case SlotState.ArmoryItemUnlocked:
                    _mpb.SetColor(ColorID, colorItemUnlocked);
                    _mpb.SetColor(ColorInnerID, colorItemUnlockedInner);
                    _mpb.SetTexture(BackgroundTexID, textureBackgroundNormal);
                    _mpb.SetFloat(EnableInnerShapeID, 1f);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
            }
        }

        protected override void OnMouseEnter()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }

            _armoryRoomTooltipManager.MouseEnter = true;
            Vector2Int gridPosition = new Vector2Int(_gridSlot.X, _gridSlot.Y);
            // Yields null for an empty cell or for an item that is not an ArmoryPlaceItem; neither
            // changes the current item.
            ArmoryPlaceItem item = _armoryShopGrid.FirstItemAtPosition(gridPosition) as ArmoryPlaceItem;
            if (item != null)
            {
                if (!_armoryRoomTooltipManager.LockTooltip)
                {
                    _armoryRoomTooltipManager.CurrentItemData = item;
                }
            }

            // The highlight update runs before the lock check, so cells keep highlighting while a
            // tooltip is locked.
            EmitEventUpdateHighlightCell(gridPosition);
            if (_armoryRoomTooltipManager.LockTooltip)
            {
                return;
            }

            // A null controller means no item controller is registered with the manager, so there
            // is nothing to show.
            if (_armoryRoomTooltipManager.ArmoryGridItemController == null)
            {
                return;
            }

            _armoryRoomTooltipManager.ArmoryGridItemController.EventInternalShowTooltip();
        }

        protected override void OnMouseExit()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }

            _armoryRoomTooltipManager.MouseEnter = false;
            // The highlight is cleared on every exit in gameplay, locked or not.
            _armoryShopGrid.ArmoryShopHighlighter.Unhighlight();
            EmitEventUnhighlightCell();
            if (_armoryRoomTooltipManager.LockTooltip)
            {
                return;
            }

            if (_armoryRoomTooltipManager.ArmoryGridItemController == null)
            {
                return;
            }

            _armoryRoomTooltipManager.ArmoryGridItemController.HideTooltipInternal();
            // Clearing the data makes OnMouseOver return early until an enter finds an item again.
            _armoryRoomTooltipManager.CurrentItemData = null;
        }

        protected override void OnMouseOver()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }

            Vector2Int gridPosition = new Vector2Int(_gridSlot.X, _gridSlot.Y);
            EmitEventUpdateHighlightCell(gridPosition);
            if (_armoryRoomTooltipManager.LockTooltip)
            {
                return;
            }

            // Hover only steers the tooltip once an item has become current, either through an
            // enter over an item or through a click.
            if (_armoryRoomTooltipManager.CurrentItemData == null)
            {
                return;
            }

            ArmoryPlaceItem item = _armoryShopGrid.FirstItemAtPosition(gridPosition) as ArmoryPlaceItem;

            // An empty cell keeps the previous item as current. The show-or-hide choice below then
            // depends on whether that item's hit test accepts this cell.
            if (item != null)
            {
                _armoryRoomTooltipManager.CurrentItemData = item;
            }

            if (_armoryRoomTooltipManager.ArmoryGridItemController == null)
            {
                return;
            }

            if (_armoryRoomTooltipManager.CurrentItemData.HitTestGridPosition(gridPosition))
            {
                _armoryRoomTooltipManager.ArmoryGridItemController.ShowTooltipDelayShow();
            }
            else
            {
                _armoryRoomTooltipManager.ArmoryGridItemController.SetInternalHideTooltip();
            }
        }

        /// <summary>
        /// Private and not an override, unlike the other handlers, and it has no gameplay-state
        /// check.
        /// </summary>
        private void OnMouseDown()
        {
            _armoryRoomTooltipManager.LockTooltip = true;
            Vector2Int gridPosition = new Vector2Int(_gridSlot.X, _gridSlot.Y);
            ArmoryPlaceItem item = _armoryShopGrid.FirstItemAtPosition(gridPosition) as ArmoryPlaceItem;

            // Clicking an empty cell still locks the tooltip but changes no pin, sound or current
            // item.
            if (item != null)
            {
                // UnPin is called before Pin(item) on each click of an item.
                _armoryShopGrid.ArmoryShopHighlighter.UnPin();
                _armoryShopGrid.ArmoryShopHighlighter.Pin(item);
                _soundPlayer.PlayUISound(GameSoundID.CommonButtonLevel1);
                _armoryRoomTooltipManager.CurrentItemData = item;
                EmitEventUpdateHighlightCell(gridPosition);
            }

            if (_armoryRoomTooltipManager.ArmoryGridItemController == null)
            {
                return;
            }

            // The lock was set at the start of this method, so unless the manager changed it, the
            // tooltip is hidden and then shown again for the current item.
            if (_armoryRoomTooltipManager.LockTooltip)
            {
                _armoryRoomTooltipManager.ArmoryGridItemController.EventInternalHideTooltip();
            }

            _armoryRoomTooltipManager.ArmoryGridItemController.EventInternalShowTooltip();
        }
    }
}
