/*
 * Contract for an armory management screen that exposes its shop grid, the scene objects used for
 * the chest, chest effect and preview item, and the settings for preview scaling and animation.
 * Callers show or hide the screen and read its grid size, highlighter, current item list and round
 * button. They can run unlock checks for the current state or for one placed item. The shop
 * position, chest, chest effect and preview object are settable, so callers can swap them at run
 * time.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IArmoryRoomManagementScreen
    {
        /// <summary>
        /// Qualified with global:: because a type of the same name would otherwise resolve inside
        /// NORDEVEX first.
        /// </summary>
        public global::ArmoryShopGrid ArmoryShopGrid { get; }
        public void ShowScreen();
        public void HideScreen();
        public Transform ItemShopPosition { get; set; }
        public GameObject Chest { get; set; }
        public GameObject ChestVFX { get; set; }
        public GameObject PreviewItem { get; set; }
        public TrailsFX.TrailEffect VFXTrailItemMoveToChest { get; }
        /// <summary>
        /// Weapons have their own preview scale ratio, separate from the ratio for other items.
        /// </summary>
        public float RatioScalePreviewItem { get; }
        public float RatioScalePreviewWeaponItem { get; }
        public ArmoryItemRoundButton ArmoryItemRoundButton { get; }
        public bool CheckConditionUnlockItem();
        public bool CheckConditionUnlockItem(ArmoryPlaceItem item);
        public ArmoryPreviewItemData ArmoryPreviewItemData { get; }
        public bool CanMove { get; }
        public IArmoryShopHighlighter Highlighter { get; }
        public Vector2Int GridSize { get; }
        public void CheckUnlockItem();
        public TypeItemList CurrentTypeItemList { get; }
    }
}
