/*
 * Keeps an inventory grid centred on an anchor and sizes a chest enclosure around it. It realigns
 * after chest setup and after growth.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class InventoryExpansionBehavior : MonoBehaviour
    {
        [SerializeField] 
        private UI.InventoryGrid inventoryGrid;
        [SerializeField] 
        private DynamicChestController chestController;

        [SerializeField] 
        private Transform centeringAnchorTransform;

        [SerializeField] 
        private int gridMaxWidth = 16;
        [SerializeField] 
        private int gridMaxHeight = 12;

        [SerializeField] 
        private Vector3 chestMargins = new Vector3(0.5f, 0, 0.5f);

        /// <summary>
        /// Does nothing without a chest controller; UpdateLayout has no such check and needs one
        /// assigned.
        /// </summary>
        public void Initialization()
        {
            if (!chestController) return;

            chestController.Initialization();
            
            AlignCenter();
        }

        public void UpdateLayout()
        {
            chestController.Initialization();
            

            AlignCenter();
        }
        
        
        public void AlignCenter()
        {
            // Without an anchor nothing moves and the enclosure is unchanged. Margins are added on
            // both sides, so bounds size (8, 1, 6) gives an enclosure of (9, 1, 7).
            if (!centeringAnchorTransform) return;
            
            Vector3 anchor = centeringAnchorTransform.transform.position;
            
            // [Scene Grid Space (absolute)] X, Z
            Bounds oldGridBounds = inventoryGrid.CalculateBounds();
            // The offset covers all three axes: anchor (0, 1, 0) and centre (3, 0, 2) move the
            // grid by (-3, 1, -2).
            Vector3 targetPosition = anchor - oldGridBounds.center;
            inventoryGrid.transform.Translate(targetPosition, Space.World);

            
            // Hollow Chest Setup

            // New Bounds
            Bounds gridBounds = inventoryGrid.CalculateBounds();

            
            // New Enclosing Area
            chestController.SetEnclosingArea(gridBounds.center ,gridBounds.size + chestMargins * 2);
        }
        
        /// <summary>
        /// (1, 1) passes when either axis still has room.
        /// </summary>
        private bool CanGrow(Vector2Int growVector)
        {
            if (growVector.x != 0 && inventoryGrid.GridWidth < gridMaxWidth) 
                return true;

            if (growVector.y != 0 && inventoryGrid.GridHeight < gridMaxHeight) 
                return true;

            return false;
        }

        /// <summary>
        /// Takes the first permitted grow vector in list order. If none is permitted the grid is
        /// unchanged, and finishCallback runs in both cases.
        /// </summary>
        public void Expand(Action finishCallback)
        {
            List<Vector2Int> growVectors = inventoryGrid.DetermineGrowVectors();
            
            // determine which expand option 
            int index = growVectors.FindIndex(v => CanGrow(v));
            if (index != -1)
            {
                Vector2Int growVector = growVectors[index];
                inventoryGrid.Grow(growVector);
                
                // AlignCenter
                AlignCenter();
            }
            
            // call Event
            finishCallback?.Invoke();
        }
    }
}
