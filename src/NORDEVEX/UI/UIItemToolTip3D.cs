/*
 * Lets a 3D item in the shop or the temporary inventory be dragged into the character inventory
 * grid, and shows its tooltip. A mouse press checks the shop state, the price and free space, then
 * sets _isCanDrag. The first OnMouseDrag builds a GridPlacedItem on the InventoryGrid, passes it
 * to the drag-drop handler and hides the item's own renderers and colliders. On mouse-up, StopDrag
 * either removes the source item when placement succeeded or shows those parts again. Hover
 * handlers update the shared CurrentUIShopItem3D, the cursor and the highlight. The tooltip
 * appears after m_Delay through a coroutine started by name, and InternalHideTooltip cancels it.
 */
namespace NORDEVEX.UI;

using System;
using NORDEVEX;
using RGUtility = global::RGUtility;
using Sirenix.Utilities;
using UnityEngine;
using Mathf = UnityEngine.Mathf;

public class UIItemToolTip3D : MonoBehaviour
{
    /// <summary>
    /// Raised with argument 1 when the right mouse button is pressed while the pointer is over the
    /// item.
    /// </summary>
    public event Action<int> eventOnMouseClick;
    /// <summary>
    /// Hover and exit are raised in pairs: _emission lets each fire at most once per enter/exit
    /// cycle.
    /// </summary>
    public event Action eventOnMouseHover;
    public event Action eventOnMouseExit;

    /// <summary>
    /// Delay in seconds; a value of 0 makes EventInternalShowTooltip show the tooltip at once
    /// instead of starting a coroutine.
    /// </summary>
    [SerializeField] [Tooltip("How long of a delay to expect before showing the tooltip.")] [Range(0, 10)]
    float m_Delay = 0.5f;

    bool _isTooltipShown = false;
    /// <summary>
    /// True after OnMouseEnter has raised eventOnMouseHover and until OnMouseExit raises
    /// eventOnMouseExit.
    /// </summary>
    bool _emission;

    IInventoryManager _inventoryManager;
    IShopItem3DProvider _shopItem3DProvider;
    UIShopItem3D _item3D;
    IInventoryMovement _inventoryMovement;
    ICursorManager _cursorManager;
    IInventoryDragDropHandler _inventoryDragDropHandler;
    IPlacementGhosting _placementGhosting;
    ICursorSetterManager _cursorSetterManager;
    ISoundPlayer _soundPlayer;
    IInventoryTemporary _inventoryTemporary;
    GridPlacedItem _gridPlacedItem;
    InstancedItem _instancedItem;
    InventoryGrid _inventoryGrid;
    IInventoryHighlighter _inventoryHighlighter;

    /// <summary>
    /// _isCanDrag is set by a mouse press that passed every check and cleared by StopDrag;
    /// OnMouseDrag does nothing without it.
    /// </summary>
    bool _isCanDrag;
    /// <summary>
    /// Set only by SetUpDrag, so OnMouseUp ends only a drag that this component started.
    /// </summary>
    bool _isDragging;
    UIShopItem3D _uiShopItem3D;
    bool _isTempItem;

    /// <summary>
    /// Horizontal plane through the world origin, used by the private screen-to-world raycast.
    /// </summary>
    Plane _raycastPlane = new Plane(Vector3.up, Vector3.zero);
    /// <summary>
    /// Looked up through Camera.main on every access rather than cached.
    /// </summary>
    Camera ViewCamera => Camera.main;

    public bool IsTempItem => _isTempItem;
    public GridPlacedItem GridPlacedItem => _gridPlacedItem;
    public InstancedItem InstancedItem => _instancedItem;

    public float TooltipDelay
    {
        get => m_Delay;
        set => m_Delay = value;
    }

    void Start()
    {
        // GetComponentInParent also checks this GameObject, so a UIShopItem3D must sit here or on
        // an ancestor. The subscriptions let it show and hide the tooltip through this component's
        // delay logic.
        _item3D = GetComponentInParent<UIShopItem3D>();
        _item3D.OnInternalHideTooltip += InternalHideTooltip;
        _item3D.OnInternalShowTooltip += EventInternalShowTooltip;

        // Every service comes from the shared container in Start, so mouse handlers that run
        // before Start would find these fields null.
        _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
        _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
        _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
        _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
        _inventoryDragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
        _placementGhosting = CoreLifetimeScope.SharedContainer.Resolve<IPlacementGhosting>();
        _cursorSetterManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>();
        _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
        _inventoryHighlighter = CoreLifetimeScope.SharedContainer.Resolve<IInventoryHighlighter>();

        // Cached here; SetUpDrag fetches it again if it is still null.
        _inventoryGrid = _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();
    }

    void OnDestroy()
    {
        // OnDestroy removes the handlers so the parent no longer calls into a destroyed component.
        if (_item3D)
        {
            _item3D.OnInternalHideTooltip -= InternalHideTooltip;
            _item3D.OnInternalShowTooltip -= EventInternalShowTooltip;
        }
    }

    /// <summary>
    /// Must be called before any mouse handler runs, because those handlers read _instancedItem and
    /// _uiShopItem3D without null checks.
    /// </summary>
    public void Setup(InstancedItem instancedItem, UIShopItem3D uiShopItem3D, bool isTempItem)
    {
        _instancedItem = instancedItem;
        _uiShopItem3D = uiShopItem3D;
        _isTempItem = isTempItem;
    }

    public virtual void OnTooltip(bool show)
    {
        if (_item3D)
        {
            _item3D.ShowTooltip(show);
        }
    }

    private void OnMouseDown()
    {
        // A press counts only in shop state, outside the menu region and under player control.
        if (_inventoryManager.InventoryState != InventoryState.Shop || _inventoryMovement.CurrentRegion == Region.Menu || _cursorManager.GameControlState != ControlState.PlayerControl)
        {
            return;
        }

        // Items that are not temporary must be affordable and have an insert position in the
        // inventory. Otherwise the press plays error feedback and a sound, and no drag is set up.
        if (!_isTempItem)
        {
            if (!_inventoryManager.CheckCanPurchaseItem(_instancedItem, false) || _inventoryManager.FindInsertPosition(_instancedItem.ItemData) == null)
            {
                _uiShopItem3D.PlayErrorFeedback();
                _soundPlayer.PlayUISound(GameSoundID.UI_ItemNoSlotOrCannotAfford);
                return;
            }
        }

        // Temporary items skip the price check. Their grid cell is created and enabled before the
        // free-space test, so the cell exists even when that test fails.
        if(_isTempItem)
        {
            if (_inventoryTemporary.UseInventoryTemporaryPosition)
            {
                _inventoryTemporary.CreateGridCell(_instancedItem);
                _inventoryTemporary.EnableGridCell();
            }

            if (_inventoryManager.FindInsertPosition(_instancedItem.ItemData) == null)
            {
                _uiShopItem3D.PlayErrorFeedback();
                return;
            }
        }

        // A new drag is allowed only while the handler reports no drag in progress.
        if (!_inventoryDragDropHandler.IsDragging)
        {
            _isCanDrag = true;
        }
    }

    void OnMouseOver()
    {
        // OnMouseOver runs every frame while the pointer stays over the collider.
        if (_inventoryMovement.CurrentRegion == Region.Menu || _cursorManager.GameControlState != ControlState.PlayerControl)
        {
            return;
        }

        // With no drag active, items that are not temporary raise the right-click event and take
        // over the shared CurrentUIShopItem3D slot if it points elsewhere.
        if (!_isTempItem && !_inventoryDragDropHandler.IsDragging)
        {
            if (Input.GetMouseButtonDown(1))
            {
                eventOnMouseClick?.Invoke(1);
            }

            if (_inventoryMovement.CurrentUIShopItem3D == null || _inventoryMovement.CurrentUIShopItem3D != _item3D)
            {
                if (!_isTempItem)
                {
                    _inventoryMovement.CurrentUIShopItem3D = _item3D;
                }
            }
        }
        else
        {
            // Temporary items, and every item during a drag, come here: temporary items turn on
            // position highlighting and refresh the highlight every frame, and the right-click
            // event fires only when no drag is active.
            if(_isTempItem && !_inventoryTemporary.CanHighlightTemporaryPosition)
            {
                _inventoryTemporary.CanHighlightTemporaryPosition = true;
            }

            if (_isTempItem)
            {
                EnableHighlightCell();
            }

            if (!Input.GetMouseButtonDown(1) || _inventoryDragDropHandler.IsDragging)
            {
                return;
            }
            
            eventOnMouseClick?.Invoke(1);
        }
    }

    /// <summary>
    /// Orientation follows shape: height &gt;= width gives Up, so a 1x1 or 1x2 (width x height)
    /// item points Up and a 2x1 item points Right. The highlight is anchored at the world position
    /// of the current temporary slot's transform origin, using that transform's local scale.
    /// </summary>
    public void EnableHighlightCell()
    {
        var itemData = _instancedItem.ItemData;
        var width = itemData.width;
        var height = itemData.height;

        var dir = height >= width ? Dir.Up : Dir.Right;

        Transform tempTransform = _inventoryTemporary.TemporaryPositionData[_inventoryTemporary.CurrentTemporaryPosition].transform;

        var grid = _inventoryTemporary.GridCellSize;
        var gridPos = Vector3.zero;
        var itemAnchoredPosition = tempTransform.TransformPoint(gridPos);
        var itemScale = tempTransform.transform.localScale;

        // A new highlight is created only before a drag has made _gridPlacedItem. The shape-based
        // direction is used only when HaveTemporaryWeapon is true; otherwise the temporary
        // inventory's own Dir is used.
        if (_gridPlacedItem == null)
        {
            var dirParam = _inventoryTemporary.HaveTemporaryWeapon ? dir : _inventoryTemporary.Dir;
            var gridPosition = _inventoryTemporary.GridOrigin;
            _inventoryHighlighter.CreateHighlight(dirParam, gridPosition, itemData, itemAnchoredPosition, itemScale);
        }

        _inventoryHighlighter.Highlight(_gridPlacedItem, itemAnchoredPosition, itemScale, true);
        // Highlight still runs when _gridPlacedItem is null; afterwards the lock state is copied
        // from the temporary inventory's LockHighlight.
        _inventoryHighlighter.LockHighlight(_inventoryTemporary.LockHighlight);
    }

    /// <summary>
    /// Claims the shared current-item slot, sets the shop cursor and starts the tooltip, in that
    /// order.
    /// </summary>
    void OnMouseEnter()
    {
        if (_inventoryMovement.CurrentRegion == Region.Menu || _cursorManager.GameControlState != ControlState.PlayerControl)
        {
            return;
        }

        if (_inventoryMovement.CurrentUIShopItem3D == null || _inventoryMovement.CurrentUIShopItem3D != _item3D)
        {
            if (!_isTempItem)
            {
                _inventoryMovement.CurrentUIShopItem3D = _item3D;
            }
        }
        _cursorSetterManager.SetCursor(CursorState.Shop);
        
        // The tooltip path may start a coroutine, which needs an active and enabled behaviour.
        if (enabled && isActiveAndEnabled)
        {
            EventInternalShowTooltip();
        }

        // Only the first enter after an exit raises eventOnMouseHover.
        if (_emission)
        {
            return;
        }
        
        _emission = true;
        eventOnMouseHover?.Invoke();

    }

    /// <summary>
    /// Runs every frame while the button is held. While the handler reports no drag, each frame
    /// goes to SetUpDrag; once it reports a drag, frames only set the grab cursor.
    /// </summary>
    void OnMouseDrag()
    {
        if (_cursorManager.GameControlState != ControlState.PlayerControl || !_isCanDrag)
        {
            return;
        }

        if(_isTempItem && !_inventoryTemporary.CanHighlightTemporaryPosition)
        {
            _inventoryTemporary.CanHighlightTemporaryPosition = true;
        }

        if (_inventoryDragDropHandler.IsDragging)
        {
            _cursorSetterManager.SetCursorHandGrab();
        }
        else
        {
            SetUpDrag();
        }
    }

    /// <summary>
    /// Builds the dragged grid item at the cursor, passes it to the drag handler and hides the
    /// source item. StopDrag undoes the hiding if placement fails.
    /// </summary>
    public void SetUpDrag()
    {
        if(_inventoryGrid is null)
        {
            // Covers a call to SetUpDrag before Start has cached the grid.
            _inventoryGrid = _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();
        }

        _gridPlacedItem = _inventoryGrid.InstantiateGridPlacedItem();
        // The raycast's success flag is ignored; worldPoint is used as returned.
        _inventoryGrid.RaycastScreenPointToWorldPoint(Input.mousePosition, out var worldPoint);

        SetData(out Vector2Int gridOrigin, out Vector3 itemAnchoredPosition, out Dir dir, worldPoint);

        _gridPlacedItem.Setup(_instancedItem.ItemData, _instancedItem, _inventoryGrid, gridOrigin, itemAnchoredPosition, dir);
        _gridPlacedItem.name = $"Item_{_instancedItem.ItemData.name}";

        // For temporary items the grid cell is created again here, after the one OnMouseDown may
        // have made.
        if (_isTempItem)
        {
            _inventoryTemporary.CreateGridCell(_instancedItem);
        }

        RGUtility.SetLayerRecursively(_gridPlacedItem.gameObject, LayerMask.NameToLayer("Inventory"));
        
        _isDragging = true;
        // The handler receives this component as the drag source, together with the new grid item.
        _inventoryDragDropHandler.StartedDragging(_inventoryGrid, _gridPlacedItem, this);
        _placementGhosting.IsItemOutsideGrid = true;

        // Renderers, the first child, mesh colliders and box colliders under transform.parent are
        // all turned off; StopDrag turns the same sets back on.
        var meshRenderers = transform.parent.GetComponentsInChildren<MeshRenderer>();
        meshRenderers.ForEach(mesh =>
        {
            mesh.enabled = false;
        });


        if (_item3D)
        {
            _item3D.OnShowVfxSmoke(false);
        }

        if (transform.childCount > 0)
        {
            transform.GetChild(0).gameObject.SetActive(false);
        }

        var meshColliders = transform.parent.GetComponentsInChildren<MeshCollider>();
        meshColliders.ForEach(mesh =>
        {
            mesh.enabled = false;
        });

        var boxColliders = transform.parent.GetComponentsInChildren<BoxCollider>();
        boxColliders.ForEach(mesh =>
        {
            mesh.enabled = false;
        });
    }

    /// <summary>
    /// For items that are not temporary, dir is Right and the origin is the floor of the cursor's
    /// local x and z. For example, local (3.7, 0, 1.2) gives cell (3, 1). Temporary items use a
    /// shape-based dir, and their default origin is replaced by the GridOrigin of the nearest
    /// UIInventoryTemporaryItem parent, if one exists.
    /// </summary>
    void SetData(out Vector2Int gridOrigin, out Vector3 itemAnchoredPosition, out Dir dir, Vector3 worldPoint)
    {

        var mousePos = worldPoint;
        var gridPos = _inventoryGrid.ItemContainerTransform.InverseTransformPoint(mousePos);

        var width = _instancedItem.ItemData.width;
        var height = _instancedItem.ItemData.height;

        var grid = _inventoryGrid.CellSize;

        if (!_isTempItem)
        {
            dir = Dir.Right;
            gridOrigin = new Vector2Int(Mathf.FloorToInt(gridPos.x), Mathf.FloorToInt(gridPos.z));
        }
        else
        {
            dir = height >= width ? Dir.Up : Dir.Right;
            gridOrigin = new Vector2Int(Mathf.FloorToInt(_inventoryGrid.GridWidth / 2), Mathf.FloorToInt(_inventoryTemporary.DistanceFromInventory));
            var temporaryItems = transform.gameObject.transform.GetComponentsInParent<UIInventoryTemporaryItem>();
            if (temporaryItems.Length != 0)
            {
                gridOrigin = temporaryItems[0].GridOrigin;
            }
        }

        var dirOffset = _instancedItem.ItemData.GetRotationOffset(dir);

        // Anchored position is the origin cell's relative position plus the item's rotation offset
        // for dir, scaled by CellSize.
        itemAnchoredPosition = _inventoryGrid.GetRelativePosition(gridOrigin.x, gridOrigin.y) + new Vector3(dirOffset.x, dirOffset.y) * _inventoryGrid.CellSize;
    }

    /// <summary>
    /// Raycast fails when the ray runs parallel to the plane or points away from it; hitPos is then
    /// Vector3.zero.
    /// </summary>
    bool RaycastScreenPointToWorldPoint(Vector3 screenPt, out Vector3 hitPos)
    {
        var ray = ViewCamera.ScreenPointToRay(screenPt);
        if (_raycastPlane.Raycast(ray, out var distance))
        {
            hitPos = ray.GetPoint(distance);
            return true;
        }
        hitPos = Vector3.zero;
        return false;
    }
    void OnMouseUp()
    {
        if (_cursorManager.GameControlState != ControlState.PlayerControl)
        {
            return;
        }
        
        // A release that did not start a drag here does nothing.
        if (_isDragging)
        {
            StopDrag(false);
        }
    }

    /// <summary>
    /// revert sends the item back and calls FinishDrag on the ghosting. isHighlightTemporary
    /// controls the highlight refresh done after a failed placement.
    /// </summary>
    public void StopDrag(bool revert = false, bool isHighlightTemporary = true)
    {
        if(_isTempItem && _inventoryTemporary.CanHighlightTemporaryPosition)
        {
            _inventoryTemporary.CanHighlightTemporaryPosition = false;
        }

        _isCanDrag = false;
        _isDragging = false;
        // The handler reports through inside and canPlace where the item ended up; these decide
        // which branch follows.
        _inventoryDragDropHandler.StoppedDragging(_inventoryGrid, _gridPlacedItem, revert, out bool inside, out bool canPlace, false, _isTempItem);
        
        _placementGhosting.IsItemOutsideGrid = false;
        // If placement succeeded and was not reverted, the source item is removed from the
        // temporary inventory and its hidden parts stay hidden.
        if ((inside || canPlace) && !revert)
        {
            _inventoryTemporary.RemoveItem(_uiShopItem3D.gameObject);
            _inventoryHighlighter.OnHighlightCell();
        }
        else
        {
            if (revert)
            {
                _placementGhosting.FinishDrag();
            }

            if (_item3D)
            {
                _item3D.OnShowVfxSmoke(true);
            }

            if (transform.childCount > 0)
            {
                transform.GetChild(0).gameObject.SetActive(true);
            }

            var meshRenderers = transform.parent.GetComponentsInChildren<MeshRenderer>();
            meshRenderers.ForEach(mesh =>
            {
                mesh.enabled = true;
            });

            var meshColliders = transform.parent.GetComponentsInChildren<MeshCollider>();
            meshColliders.ForEach(mesh =>
            {
                mesh.enabled = true;
            });

            var boxColliders = transform.parent.GetComponentsInChildren<BoxCollider>();
            boxColliders.ForEach(mesh =>
            {
                mesh.enabled = true;
            });

            // When control has left the player, the region is set back to Shop and the highlight
            // is emitted again with the lock lifted, leaving LockHighlight true.
            if (_cursorManager.GameControlState != ControlState.PlayerControl && isHighlightTemporary)
            {
                _inventoryMovement.CurrentRegion = Region.Shop;
                _inventoryTemporary.LockHighlight = false;
                _inventoryTemporary.EmitDisableHighlight();
                _inventoryTemporary.EmitEnableHighlight();
                _inventoryTemporary.LockHighlight = true;
            }
        }

        // Clears the child objects of every temporary position whose item is null.
        if (_inventoryTemporary.UseInventoryTemporaryPosition)
        {
            foreach (var data in _inventoryTemporary.TemporaryPositionData)
            {
                if (data.item == null)
                {
                    RGUtility.ClearChildren(data.transform);
                }
            }
        }
    }

    void OnMouseExit()
    {
        if (_inventoryMovement.CurrentRegion == Region.Menu)
        {
            return;
        }

        if(_isTempItem && _inventoryTemporary.CanHighlightTemporaryPosition)
        {
            _inventoryTemporary.CanHighlightTemporaryPosition = false;
        }

        // The shared slot is cleared only while it still points at this item, so an item the
        // pointer has already entered keeps its claim.
        if (!_isTempItem)
        {
            if (_inventoryMovement.CurrentUIShopItem3D == _item3D)
            {
                _inventoryMovement.CurrentUIShopItem3D = null;
            }
        }

        DisableHighlight();
        _cursorSetterManager.SetCursorDefault();
        InternalHideTooltip();

        // eventOnMouseExit fires only if a matching hover event was raised.
        if (!_emission)
        {
            return;
        }
        _emission = false;
        eventOnMouseExit?.Invoke();
    }

    public void DisableHighlight()
    {
        _inventoryHighlighter.LockHighlight(_inventoryTemporary.LockHighlight);
        _inventoryHighlighter.Unhighlight();
    }

    /// <summary>
    /// Started and stopped by its string name; StopCoroutine("DelayedShow") affects only coroutines
    /// started with that string overload.
    /// </summary>
    protected System.Collections.IEnumerator DelayedShow()
    {
        yield return new WaitForSeconds(m_Delay);
        InternalShowTooltip();
    }

    void InternalShowTooltip()
    {
        // Stops repeated show calls from calling OnTooltip again.
        if (_isTooltipShown)
            return;

        _isTooltipShown = true;
        OnTooltip(true);
    }

    public void InternalHideTooltip()
    {
        // Cancels a pending delayed show first, so a quick exit prevents a late tooltip even when
        // none is visible yet.
        StopCoroutine("DelayedShow");

        if (!_isTooltipShown)
            return;

        _isTooltipShown = false;
        OnTooltip(false);
    }

    public void EventInternalShowTooltip()
    {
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
