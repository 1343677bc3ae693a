/*
 * Fills an inventory grid with items using three strategies. The first is a backtracking fit of a
 * whole list of items, worked out on a BitGrid copy of the grid's locked and occupied cells, which
 * touches the real grid only once every item has a spot. The second is a set of single inserts
 * that try directions Up, Right, Down, Left over positions in random order and, when asked, keep
 * every valid spot and pick the one that scores highest. The third is a random test insert. All
 * grid work goes through _grid, which Awake copies from the serialized inventoryGrid, so the
 * insert methods need Awake to have run first. InsertSpecificItems passes the serialized
 * itemsToInsert list, all at one tier, to InsertItemsSmart, which orders the items and calls
 * InsertItemsFullGreedy up to twice.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX
{
    
    public class InventoryGridHelper : MonoBehaviour
    {
        /// <summary>
        /// The grid that the insert, clear and scoring methods work on; it is set from
        /// inventoryGrid in Awake, while UnlockCell and TestLevelUp use inventoryGrid directly.
        /// </summary>
        private NORDEVEX.UI.InventoryGrid _grid;


        [SerializeField] private NORDEVEX.UI.InventoryGrid inventoryGrid;
        [SerializeField] private InventoryItemManifest inventoryItemManifest;
        [SerializeField] public bool insertSpecificItems;
        
        [SerializeField] private List<ItemID> itemsToInsert;

        /// <summary>
        /// Found with FindObjectOfType on the first TestLevelUp call and reused after that.
        /// </summary>
        private InventoryLevelUpController _levelUpController;

        private void Awake()
        {
            _grid = inventoryGrid;
        }

        private void UnlockCell(int x, int y)
        {
            inventoryGrid.UnlockCell(new Vector2Int(x, y));
        }
        
        private void Clear()
        {
            // ToList copies the placed items first, so RemoveItem runs over a fixed set rather
            // than over the live sequence.
            foreach (var obj in _grid.AllPlacedItems().ToList())
            {
                _grid.RemoveItem(obj);
            }
        }

        /// <summary>
        /// Places one manifest item at the given origin and direction without any search, and logs
        /// whether PlaceItem accepted it.
        /// </summary>
        private void AddItem(ItemID itemID, Vector2Int originPosition, Dir direction, ItemRarity rarity)
        {
            var item = new InstancedItem(inventoryItemManifest.GetItem(itemID), rarity);
            var result = _grid.PlaceItem(item, originPosition, direction, true, true);
            if (result)
            {
                TestAddPlayer(item);
            }
            Debug.Log("Result = " + result);
        }

        private void TestAddPlayer(InstancedItem item)
        {
        }

        public void InsertSpecificItems(ItemRarity tier = ItemRarity.Common)
        {
            // Pairs every ID in itemsToInsert with the same tier, so each item is requested at
            // that rarity.
            InsertItemsSmart(itemsToInsert.Select(x => (x, tier)).ToList());
        }
        
        /// <summary>
        /// Search state for one item in InsertItemsFullGreedy. position and orientation hold the
        /// item's current trial spot, and backtracking is true once the item sits in the bit grid,
        /// which tells the next visit to lift it and try a later orientation instead of searching
        /// afresh. score is used only for ordering.
        /// </summary>
        private class ItemInsertState
        {
            public InventoryItemData itemData;
            public ItemRarity itemRarity;

            public Dir orientation;
            
            public int score;
            public Vector2Int position;
            public bool backtracking;
        }
        
        
        /// <summary>
        /// True only if every footprint cell at this origin and direction lies inside the bit grid
        /// and is still false; an empty footprint counts as placeable.
        /// </summary>
        private static bool IsItemPlaceable(BitGrid bitGrid, InventoryItemData itemData, Vector2Int placeObjectOrigin, Dir dir)
        {
            foreach (var position in itemData.GetGridPositionList(placeObjectOrigin, dir))
            {
                if (!bitGrid.Contains(position))
                    return false;

                if (bitGrid[position])
                    return false;
            }
            return true;
        }
    
        /// <summary>
        /// Writes setValue into each footprint cell in turn and stops at the first cell outside the
        /// grid; every caller passes a spot that IsItemPlaceable accepted, so all of its cells are
        /// inside.
        /// </summary>
        private static void SetGridCellValues(BitGrid bitGrid, InventoryItemData itemData, Vector2Int placeObjectOrigin, Dir dir, bool setValue)
        {
            foreach (var position in itemData.GetGridPositionList(placeObjectOrigin, dir))
            {
                if (!bitGrid.Contains(position))
                    return;

                bitGrid[position] = setValue;
            }
        }
        
        /// <summary>
        /// Fits all states into free cells in list order, backtracking over orientations, and
        /// places them in the real grid only if every one fits, so a false return leaves the grid
        /// unchanged.
        /// </summary>
        private bool InsertItemsFullGreedy(List<ItemInsertState> insertStates)
        {
            var nullPosition = new Vector2Int(-1, -1);
            foreach (var state in insertStates)
            {
                // Resetting means each item starts with a full search, whatever state it carried
                // in.
                state.backtracking = false;
                state.position = nullPosition;
            }

            // Orientations are tried in this order, and backtracking only moves forward through
            // the list from an item's current orientation.
            List<Dir> dirs = new List<Dir>() {
                Dir.Up,
                Dir.Right,
                Dir.Down,
                Dir.Left
            };
            var bitGrid = new BitGrid(_grid.GridWidth, _grid.GridHeight);
        
            // Searches the first free slot in bit grid and then inserts 
            bool BottomLeftImprovedInsert(ItemInsertState insertState)
            {
                // Scans rows from y 0 and each row from x 0. With backtracking false, each
                // position tries all four orientations before moving on, so the item takes the
                // earliest position where any orientation fits. With backtracking true, only the
                // orientation already set is tried, and the item takes the earliest position that
                // fits it.
                Vector2Int position = Vector2Int.zero;
                position.y = 0;
                while (position.y < bitGrid.Height)
                {
                    position.x = 0;
                    while (position.x < bitGrid.Width)
                    {
                        if (!insertState.backtracking)
                        {
                            foreach (var o in dirs)
                            {
                                if (IsItemPlaceable(bitGrid, insertState.itemData, position, o))
                                {
                                    SetGridCellValues(bitGrid, insertState.itemData, position, o, true);
                                    insertState.position = position;
                                    insertState.orientation = o;
                                    // Marks the item as placed, so a later return to it from the
                                    // main loop lifts it and tries the orientations after this
                                    // one.
                                    insertState.backtracking = true;
                                    return true;
                                }
                            }
                        }
                        else if (IsItemPlaceable(bitGrid, insertState.itemData, position, insertState.orientation))
                        {
                            SetGridCellValues(bitGrid, insertState.itemData, position, insertState.orientation, true);
                            insertState.position = position;
                            return true;
                        }
                    
                        position.x++;
                    }

                    position.y++;
                }

                return false;
            }
            
            // First clear bitGrid (it isn't usually empty when we enter this)
            // and prepopulate it with the values from the grid
            // It's set to 'true' if the cell is locked or already holds an item
            bitGrid.Reset();
            {
                Vector2Int position = Vector2Int.zero;
                position.y = 0;
                while (position.y < _grid.GridHeight)
                {
                    position.x = 0;
                    while (position.x < _grid.GridWidth)
                    {
                        bitGrid[position.x, position.y] = _grid.Grid[position].IsLocked || _grid.Grid[position].HasPlacedItem;
                        position.x++;
                    }
                    position.y++;
                }
            }

            // Now we try to insert all the items
            int stateIndex;
            // stateIndex moves forward after each placement and back after each failure; it ends
            // at Count when all items are in, or at -1 once the first item has run out of
            // orientations. Example with items A and B: A fits Up at (0,0), so the index goes to
            // 1; B finds no spot, so it goes back to 0; A is lifted and tried Right at its
            // earliest fitting spot, and on success the index returns to 1 and B searches again
            // from scratch.
            for (stateIndex = 0; stateIndex >= 0 && stateIndex < insertStates.Count; )
            {
                var item = insertStates[stateIndex];
                if (item.backtracking)
                {
                    // If we are backtracking, first remove the previous item we tried to insert because it failed
                    SetGridCellValues(bitGrid, item.itemData, item.position, item.orientation, false);
                    // Then try to insert it at a different orientation
                    var dirIndex = dirs.IndexOf(item.orientation);
                    bool foundSomethingElse = false;
                    dirIndex++;
                    // Only orientations after the current one are tried, each at its earliest free
                    // position, so a lifted item never returns to an orientation it has already
                    // used.
                    for (; dirIndex < dirs.Count; dirIndex++)
                    {
                        item.orientation = dirs[dirIndex];
                        if (BottomLeftImprovedInsert(item))
                        {
                            stateIndex++;
                            foundSomethingElse = true;
                            break;
                        }
                    }
                    // If we haven't found an orientation that works, go back one item
                    // Otherwise this loop would cycle endlessly, like if we had a 3-item loop
                    if (!foundSomethingElse)
                    {
                        stateIndex--;
                        // Clearing the flag makes the next forward visit to this item run a full
                        // search over all four orientations again.
                        item.backtracking = false;
                    }
                }
                else if (!BottomLeftImprovedInsert(insertStates[stateIndex]))
                {
                    // A fresh item that fits nowhere sends the search back to the previous item,
                    // which is still marked as placed and so gets lifted and turned.
                    stateIndex--;
                }
                else
                {
                    stateIndex++;
                }
            }
        
            // Actually place the items in the grid if we succeed
            if (stateIndex >= 0 && stateIndex == insertStates.Count)
            {
                foreach (var item in insertStates)
                {
                    // Each state becomes a new InstancedItem with its own rarity, placed at the
                    // spot and orientation found on the bit grid.
                    _grid.PlaceItem(new InstancedItem(item.itemData, item.itemRarity), item.position, item.orientation,
                        true, true);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only if both the grouped order and the plain size order fail to fit. A
        /// failed attempt places nothing, so the second attempt starts from the same grid as the
        /// first.
        /// </summary>
        public bool InsertItemsSmart(List<(ItemID, ItemRarity)> items)
        {
            var nullPosition = new Vector2Int(-1, -1);
            // insertStates is a lazy query, so each ordered query below runs it again and builds
            // its own state objects from the manifest.
            var insertStates = items.Select(x =>
            {
                var itemData = inventoryItemManifest.GetItem(x.Item1);
                // An ID the manifest does not return becomes a placeholder state, which the Where
                // below then drops.
                if (itemData == null)
                {
                    return new ItemInsertState() {
                        itemData = itemData,
                        itemRarity = ItemRarity.Common,
                        score = 0,
                        orientation = Dir.Left,
                        backtracking = false,
                        position = nullPosition
                    };
                }

                // score is the footprint's cell count; for example, a 2 by 3 item scores 6, so
                // larger items come first in every ordering.
                var cellCount = itemData.width * itemData.height;
                return new ItemInsertState() {
                    itemData = itemData,
                    itemRarity = x.Item2,
                    score = cellCount,
                    orientation = itemData.width > _grid.Grid.Width ? Dir.Left : Dir.Up,
                    backtracking = false,
                    position = nullPosition
                };
            }).Where(x => x.itemData != null);

            // Sort by score, but put weapon first
            var specialWeaponInsertStates = insertStates.Where(x =>
                x.itemData is InventoryWeaponData).OrderByDescending(x => x.score);

            // Special means a non-weapon that is unique or has at least one combination rule; the
            // next query takes every other non-weapon, so each item lands in exactly one of the
            // three groups.
            var specialInsertStates = insertStates.Where(x =>
                x.itemData is not InventoryWeaponData && (x.itemData.isUnique || x.itemData.combinationData.rules.Count > 0))
                .OrderByDescending(x => x.score);

            var insertStatesOrdered =
                insertStates.Where(x => x.itemData is not InventoryWeaponData && x.itemData.isUnique == false && x.itemData.combinationData.rules.Count == 0).OrderByDescending(x => x.score);

            // Each unique or combination item is inserted at odd indices 1, 3, 5 and so on. With
            // two weapons W1 and W2 and special items S1 and S2, the order becomes W1, S1, W2, S2.
            // If there are fewer weapons than this needs, the remaining special items are added at
            // the end of the list.
            var insertStatesList = specialWeaponInsertStates.ToList();
            // With no weapons, Mathf.Min puts the first special item at index 0 and each later one
            // at the end, so the special items keep their descending-size order.
            var p = 1;
            foreach (var insertState in specialInsertStates)
            {
                insertStatesList.Insert(Mathf.Min(p, insertStatesList.Count), insertState);
                p += 2;
            }
            insertStatesList.AddRange(insertStatesOrdered);
            
            if(InsertItemsFullGreedy(insertStatesList))
                return true;

            // The fallback ignores the weapon and special grouping and orders all items by size
            // alone; OrderByDescending is stable, so items of equal size keep their request order.
            insertStatesList = insertStates.OrderByDescending(x => x.score).ToList();
            
            if(InsertItemsFullGreedy(insertStatesList))
                return true;
            
            return false;
        }

        /// <summary>
        /// Places one item, at its fixed tier if it has one. Without isSortItem, it takes the first
        /// spot that passes both IsItemPlaceable and PlaceItem, trying directions in order and
        /// positions in random order. With isSortItem, it collects every placeable spot in all four
        /// directions and uses the one where CountGridSlotLock is highest.
        /// </summary>
        public void InsertItem(ItemID itemID, ItemRarity tier, bool isSortItem = false)
        {
            var itemData = inventoryItemManifest.GetItem(itemID);
            if (itemData == null)
                return;
            
            if (itemData.tierSetting.fixedTierItem)
                tier = itemData.tierSetting.fixedTier;
            
            var item = new InstancedItem(itemData, tier);
            var directions = new List<Dir> {Dir.Up, Dir.Right, Dir.Down, Dir.Left};
            URandom random = new URandom();
            var itemPosList = new List<ItemPos>();
            bool isInStore = false;
            foreach (var direction in directions)
            {
                if(isInStore)
                    break;
                foreach (var position in RGUtility.RandomIterate(0, 0, _grid.Grid.Width, _grid.Grid.Height, random))
                {
                    if (_grid.IsItemPlaceable(itemData, position, direction))
                    {
                        if (!isSortItem)
                        {
                            // A refused placement moves on to the next position rather than ending
                            // the search.
                            if(!_grid.PlaceItem(item, position, direction, true, true))
                                continue;
                            TestAddPlayer(item);
                            // isInStore breaks this position loop, stops the direction loop at its
                            // next pass, and skips the scoring step below.
                            isInStore = true;
                            break;
                        }
                        
                        itemPosList.Add(new ItemPos
                        {
                            pos = position,
                            dir = direction,
                            count = CountGridSlotLock(itemData,position,direction)
                        });
                    }
                }
            }

            if (!isInStore)
            {
                if (itemPosList.Count > 0)
                {
                    // Max needs a non-empty list, which the check above ensures; among equal
                    // scores the first spot collected wins, which favors earlier directions.
                    var itemPosMax = itemPosList.Max(x => x.count);
                    var maxItemPos = itemPosList.FirstOrDefault(x => x.count == itemPosMax);
                    if (_grid.PlaceItem(item, maxItemPos.pos,maxItemPos.dir , true, true))
                    {
                        TestAddPlayer(item);
                        isInStore = true;
                    }
                }   
            }
        }

        /// <summary>
        /// Runs the same search as InsertItem, except that once the grid holds any item, every
        /// placeable spot is scored with CountItemAdjacent and the highest is used; on an empty
        /// grid the first placeable spot is taken.
        /// </summary>
        public void InsertItemUnique(ItemID itemID, ItemRarity tier) {
            var item = inventoryItemManifest.GetItem(itemID);
            if (item == null) return;
            if (item.tierSetting.fixedTierItem) tier = item.tierSetting.fixedTier;
            // A snapshot of the items placed before this insert; a null result from AllPlacedItems
            // is treated as an empty grid.
            var allItems = _grid.AllPlacedItems()?.ToList() ?? new List<NORDEVEX.UI.GridPlacedItem>();
            var gridItem = new InstancedItem(item, tier);
            var directions = new List<Dir> {Dir.Up, Dir.Right, Dir.Down, Dir.Left};
            URandom random = new URandom();
            var itemPosList = new List<ItemPos>();
            bool isInStore = false;
            foreach (var direction in directions)
            {
                if(isInStore)
                    break;
                foreach (var position in RGUtility.RandomIterate(0, 0, _grid.Grid.Width, _grid.Grid.Height, random))
                {
                    if (_grid.IsItemPlaceable(item, position, direction))
                    {
                        if (allItems.Count <= 0)
                        {
                            if(!_grid.PlaceItem(gridItem, position, direction, true, true))
                                continue;
                            TestAddPlayer(gridItem);
                            isInStore = true;
                            break;
                        }
                        
                        itemPosList.Add(new ItemPos
                        {
                            pos = position,
                            dir = direction,
                            count = CountItemAdjacent(item,position,direction,allItems)
                        });
                    }
                }
            }

            if (!isInStore)
            {
                if (itemPosList.Count > 0)
                {
                    var itemPosMax = itemPosList.Max(x => x.count);
                    var maxItemPos = itemPosList.FirstOrDefault(x => x.count == itemPosMax);
                    if (_grid.PlaceItem(gridItem, maxItemPos.pos,maxItemPos.dir , true, true))
                    {
                        TestAddPlayer(gridItem);
                        isInStore = true;
                    }
                }   
            }
        }

        /// <summary>
        /// For each footprint cell and each offset in RGUtility.Directions4, adds one when that
        /// neighbor is off the grid or locked, so spots pressed against edges and locked cells
        /// score higher; a cell with two neighbors off the grid adds 2.
        /// </summary>
        private int CountGridSlotLock(InventoryItemData itemData,Vector2Int position,Dir dir)
        {
            var count = 0;
            foreach (var item in itemData.GetGridPositionList(position, dir))
            {
                foreach (var dir2 in RGUtility.Directions4)
                {
                    var posInt = item + dir2;
                    if (!_grid.Grid.Contains(posInt))
                    {
                        count++;
                        continue;
                    }

                    if (_grid.Grid[posInt].IsLocked)
                    {
                        count++;
                    }
                }
            }
            
            return count;
        }
        
        /// <summary>
        /// Counts placed items of a different ItemID that _grid.IsMaskContain matches against the
        /// neighbor mask from CreateBitGird; copies of the same item never raise the score.
        /// </summary>
        private int CountItemAdjacent(InventoryItemData itemData,Vector2Int position,Dir dir,List<NORDEVEX.UI.GridPlacedItem> gridPlacedItems )
        {
            var count = 0;
            var gid = CreateBitGird(itemData, position, dir);
            foreach (var gridPlacedItem in gridPlacedItems)
            {
                if (gridPlacedItem.ItemData.ItemID != itemData.ItemID && _grid.IsMaskContain(gid, gridPlacedItem))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Marks every in-bounds cell one offset away from a footprint cell and skips neighbors off
        /// the grid; footprint cells that neighbor each other are marked too, so the mask can
        /// include the item's own cells.
        /// </summary>
        private BitGrid CreateBitGird(InventoryItemData itemData,Vector2Int position,Dir direction)
        {
            var gird = new BitGrid(_grid.Grid.Width,_grid.Grid.Height);
            foreach (var ownedPos in itemData.GetGridPositionList(position, direction))
            {
                foreach (var dirInt in RGUtility.Directions4)
                {
                    var paddingPos = ownedPos + dirInt;
                    if (gird.Contains(paddingPos))
                        gird[paddingPos] = true;
                }
            }
            return gird;
        }

        /// <summary>
        /// Starts a level-up worth point on inventoryGrid, looking up the controller once and
        /// caching it in _levelUpController.
        /// </summary>
        public void TestLevelUp(int point = 5)
        {
            if (_levelUpController == null)
            {
                _levelUpController = FindObjectOfType<InventoryLevelUpController>();
            }
            _levelUpController.BeginLevelUp(point, inventoryGrid);
        }

        /// <summary>
        /// Picks a random manifest item at Common rarity and one random direction, then returns
        /// after the first position in random order that passes IsItemPlaceable, whether or not
        /// PlaceItem accepts the item there; if no position fits, nothing is placed.
        /// </summary>
        public void AutoInsert()
        {
            var itemToAdd = RGUtility.Pick(inventoryItemManifest.items);
            var item = new InstancedItem(itemToAdd, ItemRarity.Common);
            var rand = RGUtility.Pick(new List<Dir> {Dir.Up, Dir.Right, Dir.Down, Dir.Left});
            URandom _random;
            _random = new URandom();
            foreach (var position in RGUtility.RandomIterate(0, 0, _grid.Grid.Width, _grid.Grid.Height, _random))
            {
                if (_grid.IsItemPlaceable(itemToAdd, position, rand))
                {
                    if(_grid.PlaceItem(item, position, rand, true, true))
                        TestAddPlayer(item);
                    return;
                }
            }
        }
    }
    
}
