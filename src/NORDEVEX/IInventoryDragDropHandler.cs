/*
 * Contract for dragging placed items between inventory grids. A drag begins with StartedDragging.
 * It ends with StoppedDragging, which reports through out parameters whether a purchase happened
 * and whether a temporary item should be destroyed, or with StopDrag, which can revert.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public interface IInventoryDragDropHandler
    {
        public void StartedDragging(InventoryGrid inventoryGrid,GridPlacedItem placedItem,UIItemToolTip3D itemToolTip3D = null);
        public void StoppedDragging(InventoryGrid sourceInventoryGrid,GridPlacedItem placedItem, bool revert, out bool purchased,out bool destroyTemp,bool isInsideGrid = true,bool isTempItem = false);
        public void StopDrag(bool revert = false);
        /// <summary>
        /// Returns through placedObjectOrigin the grid origin found for the item on the target
        /// grid.
        /// </summary>
        bool CheckTargetInventoryGrid(InventoryGrid targetInventoryGrid,GridPlacedItem placedItem,bool revert,out Vector2Int placedObjectOrigin,bool isInsideGrid = true);
        public GridPlacedItem CurrentDragItem { get; }
        public Vector2Int ControllerCurrentGridOrigin { get; }
        public Dir Direction { get; }
        event Action<Vector3> OnDragStart;
        event Action OnDragEnd;
        public bool IsDragging { get; }
    }
}
