/*
 * Adapts a UIGridSlotBackground canvas cell to the same grid-slot view interface that the 3D cells
 * use. Setup must run first: it stores the slot and creates the connector flag and highlight frame
 * that ConnectGrid, OnClearPlacedItem and CountAdjacentGrid use. Links are shown through
 * InventoryCellLink connector objects rather than shader values. CountAdjacentGrid picks the
 * highlight frame shape from how many of the four neighbours are in the given list.
 */
using NORDEVEX.UI;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class GridSlotViewCanvas : IGridSlotView
    {

        UIGridSlotBackground uiGridSlot;
        GameObject connectorFlag;
        private InventoryCellLink inventoryCellLink;
        private InventoryHighlight inventoryHighlight;
        private GridSlot _gridSlot;

        public GridSlotViewCanvas(UIGridSlotBackground uiGridSlotBackground)
        {
            uiGridSlot = uiGridSlotBackground;

        }


        public void Setup(GridSlot gridSlot, float cellSize)
        {
            _gridSlot = gridSlot;
            inventoryCellLink = uiGridSlot.GetComponent<InventoryCellLink>();
            inventoryCellLink.SetObjectInGridSlot(cellSize);
            connectorFlag = inventoryCellLink.CreateConnectorFlag(uiGridSlot);
            inventoryHighlight = uiGridSlot.CreateHighlightFrame();
        }

        public void SetState(SlotState state)
        {
            uiGridSlot.State = state;
        }

        /// <summary>
        /// Builds a new four-element array on each read from the background's RectTransform, in
        /// Unity's order: bottom-left, top-left, top-right, bottom-right.
        /// </summary>
        public Vector3[] WorldCorners
        {
            get
            {
                Vector3[] corners = new Vector3[4];
                uiGridSlot.GetComponent<RectTransform>().GetWorldCorners(corners);
                return corners;
            }
        }

        GameObject GetConnectorFlag()
        {
            return connectorFlag;
        }

        public void OnClearPlacedItem()
        {
            inventoryCellLink.UpdateConnectorState(this.GetConnectorFlag(), new Vector2Int[0]);
        }

        public void ConnectGrid(List<Vector2Int> gridPositionList)
        {
            // Only the up and left neighbours are checked. When both are present,
            // UpdateConnectorState is called twice, first with up and then with left.
            Vector2Int[] directions = { Vector2Int.up, Vector2Int.left };
            var basePosition = new Vector2Int(_gridSlot.X, _gridSlot.Y);
            for (int i = 0; i < directions.Length; i++)
            {
                if (gridPositionList.Contains(basePosition + directions[i]))
                {
                    inventoryCellLink.UpdateConnectorState(this.GetConnectorFlag(), new Vector2Int[] { directions[i] });
                }
            }
        }

        public void CountAdjacentGrid(List<Vector2Int> gridPositionList)
        {
            //1-left, 2-up, 3-right, 4-down
            int adjacentCount = 0;
            // Neighbours are checked in the order left, up, right, down. index becomes the first
            // direction present (-1 if none), and activeIndex becomes the last direction missing.
            Vector2Int[] directions = { Vector2Int.left, Vector2Int.up, Vector2Int.right, Vector2Int.down };
            int index = -1;
            int activeIndex = 0;
            var basePosition = new Vector2Int(_gridSlot.X, _gridSlot.Y);

            bool[] checkArr = { false, false, false, false, false };
            for (int i = 0; i < directions.Length; i++)
            {
                if (gridPositionList.Contains(basePosition + directions[i]))
                {
                    if (index == -1)
                        index = i;

                    checkArr[i] = true;
                    adjacentCount++;

                }
                else
                {
                    activeIndex = i;
                }
            }
            //for highlight only 2 cell left and up
            //array check index 4 is corner grid
            if (adjacentCount == 2)
            {
                //check corner grid
                if (checkArr[0] && checkArr[2] || checkArr[1] && checkArr[3])
                {
                    checkArr[4] = true;
                }
                //highlight only 2 cell left and up
                for (int i = 0; i < directions.Length; i++)
                {
                    if (checkArr[i] && i != index)
                    {
                        var offset = i - index;
                        if (offset == 1)
                        {
                            break;
                        }
                        else
                        {
                            index--;
                            break;
                        }
                    }
                }

            }
            // With three neighbours, the single missing direction decides the frame.
            index = adjacentCount == 3 ? activeIndex : index;
            //choose which slot to show highlight
            Vector2Int[] directionsOffset = { new Vector2Int(-1, 1), new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, -1) };
            // The diagonal is chosen from index, wrapped into the range 0 to 3. For example, left
            // and down (index -1) give 3, which is the offset (-1, -1), and its partner is (-1,
            // 1). The two flags tell the frame whether those diagonal cells are absent from the
            // list.
            int diagonalDirections = adjacentCount == 3 ? (index + 1) % 4 : (index + 4) % 4;

            bool isDiagonalLeftNotExist = !gridPositionList.Contains(basePosition + directionsOffset[diagonalDirections]);

            bool isDiagonalRightNotExist = !gridPositionList.Contains(basePosition + directionsOffset[(diagonalDirections + 1) % 4]);
            // The first argument is the number of missing neighbours, for example 2 for a cell
            // with two neighbours in the list.
            inventoryHighlight.ChangeFrame(4 - adjacentCount, index, checkArr[4], isDiagonalLeftNotExist, isDiagonalRightNotExist);

        }

        public InventoryHighlight GetHighlightFrame()
        {
            return inventoryHighlight;
        }


        public void SetTierColor(TierScheme.TierColor tierColor)
        {
        }

        public void Dispose()
        {
        }

        public void RefreshTransform()
        {
        }
    }
}
