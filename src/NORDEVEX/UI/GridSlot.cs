/*
 * Models one cell of an inventory grid. It holds the cell's coordinates, a lock flag and the
 * placed item, and it pushes a visual state (Locked, Free, Occupied or Equipped) to its view when
 * these change. The view is set up once in the constructor, and later highlight, adjacency and
 * dispose calls pass straight through to it. While a slot is locked, item changes update the data
 * but leave the view's state alone.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class GridSlot
    {
        
        Grid<GridSlot> grid;
        int x;
        int y;

        bool isLocked;
        bool _isItemUnlocked;

        IGridSlotView _view;
        
        GridPlacedItem _placedItem;
   
        public int X { get => x; }
        public int Y { get => y; }

        public bool IsItemUnlocked
        {
            get => _isItemUnlocked;
            set => _isItemUnlocked = value;
        }
        
        public IGridSlotView View => _view;
        public GridPlacedItem PlacedItem
        {
            get => _placedItem;
            set
            {
                _placedItem = value;
                // The view is only updated when the slot is unlocked, so a locked slot keeps
                // showing Locked even after an item is assigned.
                if (!isLocked)
                    _view.SetState((HasPlacedItem)? SlotState.Occupied : SlotState.Free);
            }
        }
        
        /// <summary>
        /// Unlike the PlacedItem setter, this also records the unlock flag. An unlocked item shows
        /// as Equipped and a locked one as Occupied.
        /// </summary>
        public void PlacedArmoryItem(GridPlacedItem placedItem, bool isItemUnlocked)
        {
            _placedItem = placedItem;
            _isItemUnlocked = isItemUnlocked;
            
            if (!isLocked)
            {
                if (HasPlacedItem)
                    _view.SetState(isItemUnlocked ? SlotState.Equipped : SlotState.Occupied);
                else 
                    _view.SetState(SlotState.Free);
            }
        }

        public Vector3[] WorldCorners => _view.WorldCorners;

        public void UpdateTierStyle(TierScheme cellSchemes, ItemRarity rarity, bool update)
        {
            // Falls back to the scheme's first color when no entry matches the rarity. First
            // throws if the list is empty.
            var colorTier = cellSchemes.colors.Find(x => x.tier == rarity) ?? cellSchemes.colors.First();
            _view.SetTierColor(colorTier);
            
            if (update)
                UpdateState();
        }
        
        /// <summary>
        /// Lock takes precedence over item state. This path yields only Locked, Occupied or Free,
        /// so a refresh shows an equipped slot as Occupied.
        /// </summary>
        private void UpdateState()
        {
            if (isLocked)
            {
                _view.SetState(SlotState.Locked);
                return;
            }

            _view.SetState(HasPlacedItem ? SlotState.Occupied : SlotState.Free);
        }

        public GridSlot(Grid<GridSlot> grid, int x, int y, IGridSlotView gridSlotView, bool isLocked, float cellSize)
        {
            this.grid = grid;
            this.x = x;
            this.y = y;
            this.isLocked = isLocked;

            _view = gridSlotView;
            
            // The view gets this slot before UpdateState runs, so it is ready when the first state
            // is set.
            _view.Setup(this, cellSize);
            
            UpdateState();
        }

        /// <summary>
        /// Only the position and grid change here. The item, the lock flag and the view state stay
        /// as they were.
        /// </summary>
        public void UpdateGridData(Grid<GridSlot> grid, int x, int y, bool updateTransform)
        {
            this.grid = grid;
            this.x = x;
            this.y = y;

            if (updateTransform)
                _view.RefreshTransform();
        }

        public bool HasPlacedItem => _placedItem != null;
        public bool IsLocked
        {
            get => isLocked;
            set
            {
                isLocked = value;
                UpdateState();
            }
        }

        public void ClearPlacedItem()
        {
            // The view is told about the clear while PlacedItem is still set. The setter then
            // shows Free unless the slot is locked.
            _view.OnClearPlacedItem();
            PlacedItem = null;
        }
        
        
        // *** real time updating state
        public void ConnectGrid(List<Vector2Int> gridPositionList) => _view.ConnectGrid(gridPositionList);
        public void CountAdjacentGrid(List<Vector2Int> gridPositionList) => _view.CountAdjacentGrid(gridPositionList);
        public InventoryHighlight GetHighlightFrame() => _view.GetHighlightFrame();

        public void Dispose() => _view.Dispose();
    }
}
