/*
 * Manages one placed inventory item in a 3D grid. It sizes the item's origin and box collider to
 * the cell footprint and pushes a texture offset into its mesh renderers. It also turns Unity
 * mouse callbacks into cursor changes, grid highlighting, tooltips, a right-click context menu and
 * drag-and-drop. Services come from the shared container: the inventory manager in Awake and the
 * rest in Start, so mouse handling relies on Start having run. A drag takes two steps: OnMouseDown
 * arms _isCanDrag when the pointer hits the item, OnMouseDrag starts the drag, and OnMouseUp ends
 * it and clears both flags. Tooltips appear after m_Delay seconds through the DelayedShow
 * coroutine and are hidden by stopping it.
 */
using NORDEVEX.UI;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class GridItemController : MonoBehaviour
    {
        /// <summary>
        /// Footprint in grid cells. AlignOrigin, AlignCollider and the gizmo all scale with these,
        /// at one local unit per cell.
        /// </summary>
        [SerializeField]
        private int gridWidth = 1;
        [SerializeField]
        private int gridHeight = 1;
        /// <summary>
        /// Child that holds the item's meshes. AlignOrigin centres it on the footprint, and
        /// ApplyTextureOffset searches its children for renderers.
        /// </summary>
        [SerializeField]
        protected Transform originTransform;
        [SerializeField]
        private bool gizmoGrid;
        [SerializeField]
        protected bool enableTooltips;

        [Tooltip("How long of a delay to expect before showing the tooltip.")]
        [SerializeField]
        [Range(0f, 10f)]
        protected float m_Delay = 0.5f;

        [SerializeField]
        private bool enableTextureOffset;
        [SerializeField]
        private Vector2 itemTextureOffset;
        /// <summary>
        /// Cached shader property ID, so the per-renderer block is set without a string lookup on
        /// each call.
        /// </summary>
        protected static readonly int TextureOffsetID = Shader.PropertyToID("_TextureOffset");
        private GridPlacedItem placedItem;
        private bool _isDragging;
        /// <summary>
        /// Records whether OnTooltip(true) was sent, so show and hide only reach the placed item
        /// when the state changes.
        /// </summary>
        private bool _isTooltipShown;
        protected bool onPointerEnter;
        /// <summary>
        /// Set only by OnMouseDown after a hit test on the item, and cleared by OnMouseUp after a
        /// drag. OnMouseDrag refuses to start a drag without it.
        /// </summary>
        private bool _isCanDrag;
        protected ICursorSetterManager _cursorSetterManager;
        private IInventoryTooltipManager _tooltipManager;
        private IInventoryActionManager _inventoryActionManager;
        protected ICursorManager _cursorManager;
        private IInventoryManager _inventoryManager;
        private IInventoryDragDropHandler inventoryDragDropHandler;
        private IInventoryTemporary _inventoryTemporary;
        private Collider _collider;
        /// <summary>
        /// Box size captured in Start. UpdateCollider adds to this base, so the focused height does
        /// not build up over repeated calls.
        /// </summary>
        private Vector3 _boxColliderOriginalSize;

        public bool IsTooltipShown => _isTooltipShown;
        public Transform OriginTransform => originTransform;
        public GridPlacedItem PlacedItem { get => placedItem; set => placedItem = value; }

        public float TooltipDelay
        {
            get { return m_Delay; }
            set { m_Delay = value; }
        }

        protected virtual void Awake()
        {
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
        }


        void Start()
        {
            _cursorSetterManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>();
            _tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            _inventoryActionManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryActionManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            inventoryDragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.UI.IInventoryTemporary>();

            // store original size
            _collider = GetComponent<Collider>();
            if (_collider is BoxCollider boxCol)
            {
                _boxColliderOriginalSize = boxCol.size;
            }
            ApplyTextureOffset();

        }

        public void BeforeRender()
        {
            ApplyTextureOffset();
        }


        public void ApplyTextureOffset()
        {
            if (enableTextureOffset)
            {
                // Searches the origin and all its descendants, so every mesh of the item model
                // gets the same offset.
                MeshRenderer[] renderers = originTransform.GetComponentsInChildren<MeshRenderer>();
                SetupRenderer(renderers);
            }
        }

        public void SetupRenderer(MeshRenderer[] renderers)
        {
            if (enableTextureOffset)
            {
                foreach (MeshRenderer mesh in renderers)
                {
                    // Each renderer gets a fresh block that holds only _TextureOffset, and it
                    // replaces any block previously set on that renderer.
                    MaterialPropertyBlock materialPropBlock = new MaterialPropertyBlock();
                    materialPropBlock.SetVector(TextureOffsetID, itemTextureOffset);
                    mesh.SetPropertyBlock(materialPropBlock);
                }
            }
        }


        public void SetInteractability(bool enable)
        {
            if (_collider)
            {
                _collider.enabled = enable;
            }
        }

        public void UpdateCollider(bool isFocused)
        {
            if (_collider != null && _collider is BoxCollider boxCollider)
            {
                // Example: an original size of (2, 0.25, 3) becomes (2, 0.35, 3) when focused and
                // goes back to (2, 0.25, 3) otherwise. Before Start has run, the base is the zero
                // vector.
                boxCollider.size = _boxColliderOriginalSize + new Vector3(0, isFocused ? 0.1f : 0, 0);
            }
        }




        public void AlignOrigin()
        {
            // Centres the origin on the footprint: a 2 by 3 item puts it at (1, 0, 1.5) in local
            // space.
            originTransform.transform.localPosition = new Vector3((float)gridWidth * 0.5f, 0.0f, (float)gridHeight * 0.5f);
        }

        public void AlignCollider()
        {
            BoxCollider component = GetComponent<BoxCollider>();
            if (component == null)
            {
                Debug.Log("Need a box collider component");
                return;
            }
            // For a 2 by 3 item the box gets centre (1, 0.125, 1.5) and size (2, 0.25, 3), so it
            // covers exactly the cells from the local origin and its bottom sits at height zero.
            component.center = new Vector3((float)gridWidth * 0.5f, 0.125f, (float)gridHeight * 0.5f);
            component.size = new Vector3((float)gridWidth, 0.25f, (float)gridHeight);
        }



        protected virtual void OnMouseEnter()
        {
            // Hover only runs in gameplay control and while no drag is in progress, so a dragged
            // item does not change the cursor or highlight of items it passes over.
            if (_cursorManager.GameControlState != ControlState.Gameplay)
                return;
            if (inventoryDragDropHandler.IsDragging)
                return;

            // The cursor shows the item variant only when the grid finds a placed item under the
            // mouse, not merely because this collider was entered.
            var hasPlacedItemAtScreenPosition = PlacedItem.InventoryGrid.HasPlacedItemAtScreenPosition(Input.mousePosition);
            _cursorSetterManager.SetCursor(hasPlacedItemAtScreenPosition ? CursorState.PointerItem : CursorState.Pointer);

            PlacedItem.InventoryGrid.InventoryHighlighter.UpdateHighlight(Input.mousePosition);

            // Marks the hover, so OnMouseOver keeps checking the hit area for the tooltip on each
            // frame.
            onPointerEnter = true;
            EventInternalShowTooltip();
        }

        protected virtual void OnMouseExit()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
                return;

            if (inventoryDragDropHandler.IsDragging)
                return;

            bool isShowingContextMenu;

            if (PlacedItem.InventoryGrid.HasPlacedItemAtScreenPosition(Input.mousePosition) && PlacedItem.InventoryGrid != null)
            {
                isShowingContextMenu = !_tooltipManager.IsShowingContextMenu;
            }
            else
            {
                isShowingContextMenu = false;
            }

            // Leaving always resets to the plain pointer and refreshes the highlight for the new
            // mouse position.
            _cursorSetterManager.SetCursor(CursorState.Pointer);
            PlacedItem.InventoryGrid.InventoryHighlighter.UpdateHighlight(Input.mousePosition);
            onPointerEnter = false;
            if (enableTooltips)
            {
                InternalHideTooltip();
            }
        }

        protected virtual void OnMouseUp()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
                return;

            // The release only finishes a drag that OnMouseDrag actually started. A plain click
            // skips straight to unlocking the tooltip.
            if (_isDragging)
            {
                // All three flags are cleared, so the next drag again needs an OnMouseDown hit
                // first.
                _isDragging = false;
                placedItem.IsDrag = false;
                _isCanDrag = false;


                //ต้องใส่ true เพื่อให้มัน return back ทุกครั้งที่ปล่อย Drag
                InventoryDragDropManager.Instance.StoppedDragging(placedItem.InventoryGrid, placedItem, false, out var _, out var _
                , true, false
                );

                _cursorSetterManager.SetCursor(CursorState.Pointer);


                // When temporary positions are in use, all of them are cleared if no temporary
                // weapon remains. Otherwise only positions with no item lose their child objects.
                if (_inventoryTemporary.UseInventoryTemporaryPosition)
                {
                    if (!_inventoryTemporary.HaveTemporaryWeapon)
                    {
                        _inventoryTemporary.ClearAllPosition();
                    }
                    else
                    {
                        //ClearAll ให้หมดถ้ายังมี Dummy ไม่ครบอยู่
                        foreach (var tempData in _inventoryTemporary.TemporaryPositionData)
                        {
                            if (tempData.item == null)
                            {
                                RGUtility.ClearChildren(tempData.transform, true);
                            }
                        }
                    }
                }
            }
            // Runs on every release in gameplay, whether or not a drag happened, and undoes the
            // lock set by OnMouseDrag or OnContextMenu.
            _tooltipManager.LockTooltip(placedItem, false);
        }

        protected virtual void OnMouseDrag()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
                return;

            // While any drag is active, this item only keeps the grab cursor and does not start a
            // second drag.
            if (inventoryDragDropHandler.IsDragging)
            {
                _cursorSetterManager.SetCursorHandGrab();
                return;
            }

            if (!_tooltipManager.CanStartDrag)
                return;

            if (!_isCanDrag)
                return;

            // Setting _isDragging here is what lets OnMouseUp finish the drag. The highlight is
            // cleared before the drag manager takes over.
            _isDragging = true;
            placedItem.IsDrag = true;
            PlacedItem.InventoryGrid.InventoryHighlighter.Unhighlight();


            InventoryDragDropManager.Instance.StartedDragging(placedItem.InventoryGrid, placedItem, null);

            if (enableTooltips)
            {
                // The tooltip for this item's data is hidden and locked for the length of the
                // drag.
                var tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
                tooltipManager.ResolveTooltip(this.placedItem.ItemData)?.Hide(false);
                tooltipManager.LockTooltip(this.placedItem, true);
            }
        }

        protected virtual void OnMouseOver()
        {
            if (_cursorManager.GameControlState != ControlState.Gameplay)
                return;
            if (inventoryDragDropHandler.IsDragging)
            {
                return;
            }

            PlacedItem.InventoryGrid.InventoryHighlighter.UpdateHighlight(Input.mousePosition);

            // A right-click opens the context menu only when the tooltip manager allows it and the
            // click falls inside the item's own hit area.
            if (_tooltipManager.CanActivateContextMenu(placedItem) && Input.GetMouseButtonDown(1) && placedItem.HitTestScreenPoint(Input.mousePosition))
            {
                OnContextMenu();
            }

            if (!inventoryDragDropHandler.IsDragging)
            {
                var hasPlacedItemAtScreenPosition = PlacedItem.InventoryGrid.HasPlacedItemAtScreenPosition(Input.mousePosition) && !_tooltipManager.IsShowingContextMenu;
                _cursorSetterManager.SetCursor(hasPlacedItemAtScreenPosition ? CursorState.PointerItem : CursorState.Pointer);

            }


            // This runs each frame while the item is hovered. Inside the hit area it starts
            // DelayedShow again, and because InternalShowTooltip checks _isTooltipShown, only the
            // first delay to finish calls OnTooltip(true). Outside the hit area the tooltip is
            // hidden and pending delays are stopped.
            if (onPointerEnter && enableTooltips)
            {
                if (PlacedItem.HitTestScreenPoint(Input.mousePosition))
                {
                    StartCoroutine("DelayedShow");
                }
                else
                {
                    InternalHideTooltip();
                }
            }
        }

        /// <summary>
        /// Unlike the other mouse handlers, this one does not check the control state.
        /// </summary>
        protected virtual void OnMouseDown()
        {
            if (inventoryDragDropHandler.IsDragging)
            {
                return;
            }

            // In Customize state a click is handed to the action manager, and no drag is armed.
            if (_inventoryManager.InventoryState == InventoryState.Customize)
            {
                _inventoryActionManager.HandlePlacedItemClick(placedItem);
                return;
            }


            if (placedItem.HitTestScreenPoint(Input.mousePosition))
            {
                _isCanDrag = true;
                // Records this item's object as the current one. When temporary positions are
                // used, it also asks for grid cells built from the item's instance.
                _inventoryTemporary.CurrentGridPlaceItem = this.PlacedItem.gameObject;

                if (_inventoryTemporary.UseInventoryTemporaryPosition)
                {
                    _inventoryTemporary.CreateGridCell(placedItem.InstancedItem);
                }
            }
        }


        private void OnTooltip(bool show)
        {
            if (placedItem != null)
            {
                placedItem.ShowTooltip(show);
            }
        }

        /// <summary>
        /// Started by name, so InternalHideTooltip can stop it with StopCoroutine using the same
        /// name.
        /// </summary>
        protected IEnumerator DelayedShow()
        {
            yield return new WaitForSeconds(this.m_Delay);
            InternalShowTooltip();
        }

        protected void InternalShowTooltip()
        {
            if (_isTooltipShown == false)
            {
                _isTooltipShown = true;

                OnTooltip(true);
            }
        }

        protected void InternalHideTooltip()
        {
            // Stopping first cancels a pending show, so an exit before m_Delay has passed never
            // shows the tooltip.
            StopCoroutine("DelayedShow");
            if (_isTooltipShown == true)
            {
                _isTooltipShown = false;

                OnTooltip(false);
            }


        }

        public void EventInternalHideTooltip()
        {
            InternalHideTooltip();
        }

        public void EventInternalShowTooltip()
        {
            if (enableTooltips)
            {
                if (this.m_Delay > 0.0f)
                    StartCoroutine("DelayedShow");
                else
                    InternalShowTooltip();
            }
        }


        private void OnContextMenu()
        {
            var tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            var tooltip = tooltipManager.ResolveTooltip(this.PlacedItem.ItemData);
            // Returns early when no tooltip exists for the item data or when the inventory is in
            // Return state.
            if (tooltip == null)
            {
                return;
            }

            if (_inventoryManager.InventoryState == InventoryState.Return)
                return;


            // Shows the tooltip in its context-menu form, then locks both the highlight on this
            // item and the tooltip.
            PlacedItem.ShowTooltip(true);
            tooltip.EnabledContextMenu();

            PlacedItem.InventoryGrid.InventoryHighlighter.LockHighlight(this.placedItem);
            tooltipManager.LockTooltip(this.PlacedItem, true);
        }

        private void OnDrawGizmos()
        {
            if (!gizmoGrid)
                return;
            for (int index1 = 0; index1 < gridWidth; ++index1)
            {
                for (int index2 = 0; index2 < gridHeight; ++index2)
                {
                    Gizmos.color = Color.blue;
                    // Draws one wire box at the centre of each cell, 0.95 wide so that
                    // neighbouring boxes leave a visible gap.
                    Gizmos.DrawWireCube(new Vector3((float)index1 + 0.5f, 0.1f, (float)index2 + 0.5f), new Vector3(0.95f, 0.2f, 0.95f));
                }
            }
        }
    }
}
