/*
 * Handles mouse drag-and-drop of placed items between a set of inventory grids. StartedDragging
 * records the source grid, the item, its facing, and where the cursor grabbed it, both in cells
 * and in canvas units. While an item is held, Update eases it toward the cursor, turns it on
 * right-click and cancels on Back. StoppedDragging finds the grid under the cursor, takes the item
 * out of its source and places it at the cursor cell minus the grab offset. If that placement
 * fails, or the drag is reverted, it puts the item back where it was.
 */
using NORDEVEX.UI;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using VContainer;

namespace NORDEVEX {
    public class InventoryDragDropManager : MonoBehaviour, IInventoryDragDropHandler {
        
        /// <summary>
        /// Facing of the dragged item. It starts as the item's own direction, right-click changes
        /// it, and it is used when placing on drop.
        /// </summary>
        protected Dir _direction;

        protected InventoryGrid _draggingGrid;
        protected GridPlacedItem _draggingItem;

        /// <summary>
        /// Cell offset from the item's GridOrigin to the grabbed cell. Grabbing cell (3,2) of an
        /// item at (2,1) gives (1,1), so dropping with the cursor on (5,4) places the origin at
        /// (4,3).
        /// </summary>
        protected Vector2Int _mouseGridPositionOffset;
        /// <summary>
        /// Canvas-unit offset from the item's anchored position to the cursor, including the start
        /// facing's rotation offset. Update uses it to keep the item under the same grab point.
        /// </summary>
        private Vector2 _mouseDragAnchoredOffset;

        protected Vector2Int _controllerCurrentGridOrigin;

        public static InventoryDragDropManager Instance { get; private set; }

        protected ISoundPlayer _soundPlayer;



        protected virtual void Awake() {
            // The last manager to run Awake becomes Instance.
            Instance = this;

            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        }

        [SerializeField]
        protected List<InventoryGrid> managedInventoryGrids;
        
        /// <summary>
        /// True from StartedDragging until StoppedDragging clears _draggingItem.
        /// </summary>
        public bool IsDragging => _draggingItem != null;
        public GridPlacedItem CurrentDragItem => _draggingItem;
        public Vector2Int ControllerCurrentGridOrigin => _controllerCurrentGridOrigin;
        

        public event System.Action<Vector3> OnDragStart;
        public event System.Action OnDragEnd;
        
        protected void EmitOnDragStart(Vector3 pos) {
            this.OnDragStart?.Invoke( pos );
        }

        protected void EmitOnDragEnd() {
            this.OnDragEnd?.Invoke();
            // The drop sound plays on every drag end, whether the item landed or was put back.
            _soundPlayer.PlayUISound( GameSoundID.Inv_Dragging_Drop );
        }

        public Dir Direction => _direction;


        public virtual void StartedDragging( InventoryGrid inventoryGrid, GridPlacedItem placedItem, UIItemToolTip3D itemToolTip3D = null) {
            
            // The system cursor stays hidden for the whole drag, and StoppedDragging shows it
            // again.
            UnityEngine.Cursor.visible = false;

            _draggingGrid = inventoryGrid;
            _draggingItem = placedItem;
            _direction = placedItem.Direction;

            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle( inventoryGrid.ItemContainer, Input.mousePosition, inventoryGrid.CanvasCamera, out localPoint );
            Vector3 worldPoint;
            RectTransformUtility.ScreenPointToWorldPointInRectangle( inventoryGrid.ItemContainer, Input.mousePosition, null, out worldPoint );

            Vector2Int mouseGridPosition = inventoryGrid.ConvertLocalPosition( localPoint );
            Vector2Int mouseGridPositionOffset = mouseGridPosition - placedItem.GridOrigin;
            
            // Update subtracts this offset and adds the current facing's rotation offset. So with
            // the cursor still and the facing unchanged, the target equals the item's starting
            // anchored position. Turning the item shifts it by the difference in rotation offsets.
            Vector2 anchoredOffset = localPoint - placedItem.GetComponent<RectTransform>().anchoredPosition;

            Vector2 rotationOffset = (Vector2)placedItem.ItemData.GetRotationOffset( _direction ) * _draggingGrid.CellSize;
            anchoredOffset += rotationOffset;
            
            Debug.Log($"LocalPoint = {localPoint} worldPoint = {worldPoint} mouseGridPosition = {mouseGridPosition} mouseGridPositionOffset = {mouseGridPositionOffset} anchoredOffset = {anchoredOffset}");
            
            _mouseGridPositionOffset = mouseGridPositionOffset;
            _mouseDragAnchoredOffset = anchoredOffset;

        }

        
        public virtual void StopDrag(bool revert = false) {
            



        }

        /// <summary>
        /// Both out flags are always false here. The cursor and drag state are cleared first, so
        /// Update stops moving the item even if the placement below fails.
        /// </summary>
        public virtual void StoppedDragging( InventoryGrid sourceInventoryGrid, GridPlacedItem placedItem, bool revert, out bool purchased, out bool destroyTemp, bool isInsideGrid = true, bool isTempItem = false) {

            purchased = false;
            destroyTemp = false;
            UnityEngine.Cursor.visible = true;
            _draggingGrid = null;
            _draggingItem = null;
            // Here must be detected which grid it lands on, we need to do something like this in order to make
            // cursors work.

            InventoryGrid targetGrid = null;


            // The first grid in managedInventoryGrids with a valid cell under the cursor is the
            // target, so list order decides which grid wins where grids overlap.
            foreach ( var grid in managedInventoryGrids ) {

                Vector3 hit = Input.mousePosition;

                Vector2 placedOnDrag;
                RectTransformUtility.ScreenPointToLocalPointInRectangle( grid.ItemContainer, hit, grid.CanvasCamera, out placedOnDrag );

                Vector2Int howManyGridPlacement = grid.ConvertLocalPosition( placedOnDrag );

                if ( grid.IsValidGridPosition( howManyGridPlacement ) ) {
                    Debug.Log( "test aGrid " + grid.name + " == TARGET " );
                    targetGrid = grid;
                    break;
                }
            }



            // Remove item from source grid and remove it.
            sourceInventoryGrid.RemoveItem( placedItem );

            // After removal, the same InstancedItem is placed again, either into the target grid
            // or back into the source.
            InstancedItem instancedItem = (placedItem.InstancedItem);
            
            bool successMove = false;

            if ( targetGrid != null ) {

                // Fetch target grid region.
                var inMouseClick = Input.mousePosition;

                Vector2 inGridLocalPoint;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(targetGrid.ItemContainer, inMouseClick, targetGrid.CanvasCamera, out inGridLocalPoint);
                Vector2Int inOfGridMousePosition = targetGrid.ConvertLocalPosition(inGridLocalPoint);
                // Shifting by the grab offset turns the cursor cell into the origin the item would
                // have.
                inOfGridMousePosition -= _mouseGridPositionOffset;

                if ( targetGrid.IsValidGridPosition( inOfGridMousePosition ) ) {

                    // The placement check uses the facing as it is now, including right-click
                    // turns. A revert never places into the target.
                    if ( targetGrid.IsItemPlaceable( placedItem.ItemData, inOfGridMousePosition, _direction ) && !revert ) {

                        Debug.Log("Will Drop Object at "+inOfGridMousePosition);
                        targetGrid.PlaceItem( instancedItem, inOfGridMousePosition, _direction, false, true );
                        successMove = true;

                    }
                    else {
                        Debug.Log("[Cannot Drop!] Drop Object at "+inOfGridMousePosition);
                    }

                }
            }

            if ( !successMove || revert) {
                // A failed or reverted drop restores the item's old origin and its old Direction,
                // not the rotated one.
                sourceInventoryGrid.PlaceItem( instancedItem, placedItem.GridOrigin, placedItem.Direction, false, true);
            }
            else {
                if ( targetGrid != null ) {
                    targetGrid.EmitGridUpdated();
                }
                
            }

            // The source is always refreshed, because the item was removed from it even if it was
            // placed back.
            sourceInventoryGrid.EmitGridUpdated();

        }
        
        /// <summary>
        /// These overloads accept every target here (origin left at default) and are virtual so
        /// subclasses can add checks.
        /// </summary>
        public virtual bool CheckTargetInventoryGrid( InventoryGrid targetInventoryGrid, GridPlacedItem placedItem, bool revert, out Vector2Int placedObjectOrigin, bool isInsideGrid = true) {
            placedObjectOrigin = default(Vector2Int);
            return true;
        }

        public virtual bool CheckTargetInventoryGrid( InventoryGrid targetInventoryGrid, GridPlacedItem placedItem, Vector2Int placedObjectOrigin, bool revert) {
            return true;
        }

        protected virtual void Update() {

            // Does nothing while no item is held.
            if (_draggingItem == null) return;

            if ( Input.GetMouseButtonDown( 1 ) ) {
                // Each right-click advances the facing to the next value from GetNextDir.
                _direction = InventoryItemData.GetNextDir( _direction );
            }

            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle( _draggingGrid.ItemContainer, Input.mousePosition, _draggingGrid.CanvasCamera, out localPoint );
            localPoint += new Vector2( -_mouseDragAnchoredOffset.x, -_mouseDragAnchoredOffset.y );
            
            Vector2Int rotationOffset = _draggingItem.ItemData.GetRotationOffset( _direction );
            localPoint += new Vector2( rotationOffset.x, rotationOffset.y ) * _draggingGrid.CellSize;

            float angle = _draggingItem.ItemData.GetRotationAngle(_direction);

            // A lerp factor of unscaledDeltaTime × 20 ignores timeScale. At 60 fps it closes about
            // a third of the remaining gap per frame, and the ×30 rotation closes about half.
            _draggingItem.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(
                _draggingItem.GetComponent<RectTransform>().anchoredPosition, localPoint,
                Time.unscaledDeltaTime * 20f );
            // The Z angle is negated, so a positive rotation angle turns the item clockwise on
            // screen.
            _draggingItem.transform.localRotation = Quaternion.Lerp(_draggingItem.transform.localRotation, Quaternion.Euler(0,0,-angle), Time.unscaledDeltaTime * 30 );

            if ( UIGetInputRewired.Instance.GetButtonDown( "Back" ) ) {
                // Back cancels the drag with revert true, so the item goes back to its source
                // origin and facing.
                Instance.StoppedDragging( _draggingItem.InventoryGrid, _draggingItem, true, out _, out _, true );
            }


        }





        
    }
}
