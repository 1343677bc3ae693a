using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The inventory screen as the rest of the game uses it: its state, the player's grid and
    /// items, buying, selling and placing, and the shop buttons' highlights.
    /// Implemented by UIInventoryManagementScreen.
    /// </summary>
    public interface IInventoryManager
    {
        event Action OnInventoryState;

        InventoryState InventoryState { get; }
        GameObject CharacterInventoryGrid { get; }
        bool IsRollActive { get; }

        int GetSellPrice(InstancedItem item);
        int GetBuyPrice(InstancedItem item);
        IEnumerable<InstancedItem> AllInstancedItems();
        int AllCellUnLockInventory();
        InsertPosition FindInsertPosition(InventoryItemData itemData);
        List<Powerup> GetAllPowerUpOfItem(InstancedItem instancedItem);
        void PlaceItem(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit);
        bool PurchaseItem(InstancedItem item);
        void ProcessEquipWeapon(bool validOnMainInventory);
        bool CheckCanPurchaseItem(InstancedItem item, bool canRemoveGold = true);
        void SetStatFlicker(string id);
        Vector2Int ScreenPositionToInventoryPosition(Vector2 screenPos);
        void HighlightBtnRoll(bool isHighlight);
        void HighlightBtnNextLevel(bool isHighlight);
        void ExpandInventory(int slots);
    }
}
