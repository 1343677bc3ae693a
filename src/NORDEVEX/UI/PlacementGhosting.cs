/*
 * Shows a ghost copy of a dragged item on the target inventory grid. Drag start and end events
 * from the drag handler create and destroy the copy. While a drag item is set, LateUpdate
 * repositions the ghost each frame and swaps its materials to show whether placement is valid.
 * Mouse-started drags snap the ghost to the computed grid origin and rotation. Controller-started
 * drags copy the dragged item's own transform.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class PlacementGhosting : MonoBehaviour, IPlacementGhosting
    {
        [SerializeField] private Material ghostingSuccess;
        [SerializeField] private Material ghostingFailure;
        [SerializeField] private InventoryGrid targetInventory;
        [SerializeField] private GameObject ghostingPrefab;
        
        /// <summary>
        /// These hold the last snapped placement. UpdateGhosting returns early, leaving the ghost
        /// and its materials as they are, when neither has changed. FinishDrag resets the origin to
        /// (-1,-1).
        /// </summary>
        private Vector2Int oldPlacedObjectOrigin;
        private Dir oldDir;
        private MeshRenderer[] _renderer;
        private Texture2D mainTex;
        
        private GridPlacedItem _ghostingPlacedItem;
        private GameObject _ghostingObject;

        private IInventoryDragDropHandler dragDropHandler;
        private IInventoryMovement _inventoryMovement;

        /// <summary>
        /// On the mouse path this is passed negated as the last argument of the grid check.
        /// </summary>
        private bool _isItemOutSideGrid; 
        public GridPlacedItem CurrentGhostingItem => _ghostingPlacedItem;

        public bool IsItemOutsideGrid { get => _isItemOutSideGrid; set => _isItemOutSideGrid = value; }

        private void Awake()
        {
            dragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            dragDropHandler.OnDragStart += SetupDrag;
            dragDropHandler.OnDragEnd += FinishDrag;
        }

        private void OnDestroy()
        {
            dragDropHandler.OnDragStart -= SetupDrag;
            dragDropHandler.OnDragEnd -= FinishDrag;
        }

        /// <summary>
        /// The ghost's x and z match the dragged item's, y is forced to 0, and the rotation is
        /// copied.
        /// </summary>
        public void SetupDrag(Vector3 mousePosition)
        {
            _ghostingPlacedItem = dragDropHandler.CurrentDragItem;
            
            Initialization();
            
            //update position and rotation of GhostingObject
            _ghostingObject.transform.localPosition = new Vector3(_ghostingPlacedItem.transform.localPosition.x, 0, _ghostingPlacedItem.transform.localPosition.z);
            _ghostingObject.transform.localRotation = _ghostingPlacedItem.transform.localRotation;
        }

        /// <summary>
        /// Clones the first child of the item's GridItemController under a new ghost instance
        /// parented to the grid's item container. The source's main texture is stored for the
        /// success style. The clone's mesh renderers are passed to the controller's SetupRenderer.
        /// </summary>
        private void Initialization()
        {
            _ghostingObject = Instantiate(ghostingPrefab, targetInventory.ItemContainerTransform);

            var controller = _ghostingPlacedItem.GetComponentInChildren<GridItemController>();
            
            var target = _ghostingPlacedItem.GetComponentInChildren<GridItemController>().transform.GetChild(0);
            var ghostingVisualChild = Instantiate(target, _ghostingObject.transform);
            
            mainTex = (Texture2D)target.GetComponentInChildren<Renderer>().material.GetTexture("_MainTex");
            _renderer = ghostingVisualChild.GetComponentsInChildren<MeshRenderer>();
            controller.SetupRenderer(_renderer);
            
        }

        /// <summary>
        /// A valid placement uses the success material with the item's texture set on "_MainColor";
        /// an invalid one uses the plain failure material.
        /// </summary>
        private void UpdateStyle(bool check)
        {
            foreach (var rend in _renderer)
            {
                if(check)
                {
                    rend.material = ghostingSuccess;
                    rend.material.SetTexture("_MainColor", mainTex);
                }
                else
                {
                    rend.material = ghostingFailure;
                }
            }
        }
        
        /// <summary>
        /// The next drag builds a fresh ghost in SetupDrag.
        /// </summary>
        public void FinishDrag()
        {
            Destroy(_ghostingObject);
            _ghostingPlacedItem = null;
            oldPlacedObjectOrigin = new Vector2Int(-1, -1);
        }

        private void Active(bool check)
        {
            _ghostingObject.SetActive(check);
        }

        /// <summary>
        /// Does nothing without a drag item. For mouse drags the grid check yields a placement
        /// origin. The ghost is placed at the grid's relative position for that origin plus the
        /// rotation offset times the cell size, with the vector's y used as local z. For example,
        /// if the relative position is (2,1,0), the offset is (1,0) and the cell size is 1, the
        /// local position is (3,0,1). The ghost is shown only when that origin is a valid grid
        /// cell.
        /// </summary>
        public void UpdateGhosting(Dir _direction)
        {
            if (_ghostingPlacedItem == null)
            {
                return;
            }
            
            bool isValid = false;
           
            if (_inventoryMovement.IsMouseStartDrag)
            {
                isValid = InventoryDragDropManager.Instance.CheckTargetInventoryGrid(targetInventory, _ghostingPlacedItem,
                    false,
                    out var placedObjectOrigin, !_isItemOutSideGrid);

                if (placedObjectOrigin == oldPlacedObjectOrigin && oldDir == _direction)
                    return;

                oldPlacedObjectOrigin = placedObjectOrigin;
                oldDir = _direction;
                
                Vector2Int rotationOffset = _ghostingPlacedItem.ItemData.GetRotationOffset(oldDir);
                Vector3 placedObjectWorldPosition = targetInventory.GetRelativePosition(placedObjectOrigin.x, placedObjectOrigin.y)
                                                    + new Vector3(rotationOffset.x, rotationOffset.y) * targetInventory.CellSize;

                _ghostingObject.transform.localPosition = new Vector3(placedObjectWorldPosition.x, 0, placedObjectWorldPosition.y);
                _ghostingObject.transform.localRotation = Quaternion.Euler(0, _ghostingPlacedItem.ItemData.GetRotationAngle(oldDir), 0);
                
                Active(IsTargetInventory(placedObjectOrigin));
            }
            else
            {
                // For controller drags the check uses the handler's current controller origin, and
                // the ghost stays visible.
                isValid = InventoryDragDropManager.Instance.CheckTargetInventoryGrid(targetInventory, _ghostingPlacedItem,
                    dragDropHandler.ControllerCurrentGridOrigin,
                    false);
                
                //update position and rotation of GhostingObject
                _ghostingObject.transform.localPosition = new Vector3(_ghostingPlacedItem.transform.localPosition.x, 0, _ghostingPlacedItem.transform.localPosition.z);
                _ghostingObject.transform.localRotation = _ghostingPlacedItem.transform.localRotation;
                
                Active(true);
            }
            
            //update color and ghostingMesh
            UpdateStyle(isValid);   
        }

        /// <summary>
        /// Skips updating when no drag is active or when the mouse ray misses the grid, in either
        /// input mode.
        /// </summary>
        private void LateUpdate()
        {
            if (_ghostingPlacedItem == null)
            {
                return;
            }

            if (!targetInventory.RaycastScreenPointToWorldPoint(Input.mousePosition, out var worldPos))
            {
                return;
            }

            UpdateGhosting(InventoryDragDropManager.Instance.Direction);
        }

        private bool IsTargetInventory(Vector2Int placeObjectOrigin)
        {
            if (targetInventory.IsValidGridPosition(placeObjectOrigin))
            {
                return true;
            }
            return false;
        }
    }
}
