/*
 * Builds a canvas-based inventory grid and places item views on it. Awake creates a slot for every
 * cell, each with a background instance, and marks it available from the current character's
 * starting mask. It then sizes the grid's rect and layout cells from CellSize. PlaceItem checks
 * the footprint, spawns the item view under the item container and links every covered cell to
 * that view. SetPromptStatus raises the item canvas above other content while prompting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using IObjectResolver = VContainer.IObjectResolver;
using IObjectResolverExtensions = VContainer.IObjectResolverExtensions;
using NORDEVEX;
namespace NORDEVEX.UI
{
    public class InventoryGrid2D : InventoryGrid
    {
        [SerializeField] UIGridSlotBackground cellPrefab = null;
        [SerializeField] RectTransform itemContainerTransform = null;
        Canvas canvas;
        Canvas itemContainerCanvas;
        
        IGameStateProvider _gameStateProvider;

        public override Camera CanvasCamera
        {
            get
            {
                return canvas.worldCamera;
            }
        }

        public override RectTransform ItemContainer
        {
            get
            {
                return itemContainerTransform;
            }
        }

        /// <summary>
        /// The game state provider must already hold the current character data when Awake runs.
        /// </summary>
        protected override void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            
            var mask = _gameStateProvider.CurrentCharacterData.startingInventoryMask;

            _grid = new Grid<GridSlot>(gridWidth, gridHeight, (Grid<GridSlot> grid, int x, int y) => {
                UIGridSlotBackground slot = GameObject.Instantiate<UIGridSlotBackground>(cellPrefab, backgroundContainerTransform);
                slot.gameObject.name = $"Slot_{x}_{y}";
                // Only the player inventory consults the mask; in every other grid type all slots
                // are created unavailable.
                bool isAvailable =
                    inventoryType == InventoryGridType.PlayerInventory
                    && IsAvailable(x, y, mask);

                return new GridSlot(grid, x, y, new GridSlotViewCanvas(slot), isAvailable, cellSize);
            });

            canvas = GetComponentInParent<Canvas>();
            itemContainerCanvas = itemContainerTransform.GetComponent<Canvas>();
            // For example, a 6x4 grid with a CellSize of 100 gets a 600x400 rect.
            GetComponent<RectTransform>().sizeDelta = new Vector2(gridWidth, gridHeight) * CellSize;
            backgroundContainerTransform.GetComponent<GridLayoutGroup>().cellSize = new Vector2(CellSize, CellSize);
        }

        /// <summary>
        /// A true mask entry blocks the cell, and cells outside the mask's bounds are unavailable.
        /// Mask rows are read flipped: with a mask height of 5, grid y = 0 reads mask[x, 4].
        /// </summary>
        private bool IsAvailable(int x, int y, ScriptableMask mask)
        {
            int masktWidth = mask.mask.GetLength(0);
            int masktHeight = mask.mask.GetLength(1);

            return x >= 0 && x < masktWidth && y >= 0 && y < masktHeight && mask.mask[x, masktHeight - y - 1] == false;
        }

        public override void SetPromptStatus(bool isPrompt)
        {
            // Sorting order is 11 while prompting and 1 otherwise.
            itemContainerCanvas.sortingOrder = 
                isPrompt ? 
                11 : 
                1;
        }

        public override bool PlaceItem(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit, bool reportItemCountUpdated = true)
        {
            if (IsItemPlaceable(item.ItemData, placeObjectOrigin, dir))
            {
                List<Vector2Int> gridPositionList = item.ItemData.GetGridPositionList(placeObjectOrigin, dir);

                Vector2Int rotationOffset = item.ItemData.GetRotationOffset(dir);

                // The origin cell's position plus the rotation offset in cells, scaled to pixels.
                // For example, an offset of (1,0) with a CellSize of 64 adds 64 on x.
                Vector3 placeWorldPosition = GetRelativePosition(placeObjectOrigin.x, placeObjectOrigin.y) +  new Vector3(rotationOffset.x, rotationOffset.y) * CellSize;

                GridPlacedItem newPlaceObject = GameObject.Instantiate<GridPlacedItem>(placedItemPrefab, itemContainerTransform);
                newPlaceObject.Setup(item.ItemData, item, this, placeObjectOrigin, placeWorldPosition, dir);
                newPlaceObject.gameObject.name = "Item_" + item.ItemData.name;

                _placedItems.Add(newPlaceObject);

                // Every covered cell points to the same placed object, is linked to the whole
                // footprint and gives its highlight frame to the item.
                for (int i = 0; i < gridPositionList.Count; i++)
                {
                    _grid[gridPositionList[i]].PlacedItem = newPlaceObject;
                    _grid[gridPositionList[i]].ConnectGrid(gridPositionList);  
                    newPlaceObject.AddGridList(_grid[gridPositionList[i]].GetHighlightFrame());

	                _grid[gridPositionList[i]].CountAdjacentGrid(gridPositionList);

                }

                // Passing false lets callers place several items and emit once.
                if (emit) EmitGridUpdated();

                return true;
            }
            else
            {
                // Nothing is instantiated or recorded when the footprint is not placeable.
                return false;
            }

        }


    }
}
