/*
 * Shared state for moving through the inventory: current region and shop item, drag and mouse
 * flags, key use, highlighted cell, grid size and movement delay. Events tell listeners about
 * highlight setup, mouse highlighting, drag start and combine checks.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public interface IInventoryMovement
    {
        Region CurrentRegion { get; set; }
        UIShopItem3D CurrentUIShopItem3D { get; set; }
        bool IsHaveHighlightCellObject { get; set; }
        SwitchDirection Direction { get;}
        Vector2Int GridSize { get; }
        bool IsMouseStartDrag { get; set; }
        bool IsDragging {  get; set; }
        int PositionYCurrent {  get; set; }
        float TimeDelayMovement {  get; }
        bool UsingKey {  get; set; }
        bool IsMouse {  get; }
        /// <summary>
        /// Selects the current region from a grid position.
        /// </summary>
        void SetCurrentRegionInventory(Vector2Int position);
        Vector2Int CurrentHighlightCellPosition { get; }
        event Action<bool> eventShopHighlightWithMouse;
        event Action<bool> eventSetupHighlight;
        event Action eventStartDrag;
        event Action eventCheckEventCombine;
    }
}
