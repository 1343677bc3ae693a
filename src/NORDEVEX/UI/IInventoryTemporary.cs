/*
 * Sets the contract between the spare-slot code and its callers: read-only properties give the
 * slots' layout and placement data, writable properties carry highlight, tooltip and selection
 * state, and the methods test, place, remove and highlight items. Most methods return nothing, so
 * results come back through the range check's bool and out values and the int from item creation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The spare slots beside the inventory grid, where items wait before they are placed: their
    /// positions and items, the highlight of their cells, and moving items in and out.
    /// Implemented by InventoryTemporaryPosition.
    /// </summary>
    public interface IInventoryTemporary
    {
        List<PositionShop3DData> TemporaryPositionData { get; }
        bool UseInventoryTemporaryPosition { get; }
        bool HaveEmptyPosition { get; }
        bool HaveTemporaryWeapon { get; }
        int DistanceFromInventory { get; }
        Dir Dir { get; }
        Vector2Int GridOrigin { get; }
        Vector3 GridCellSize { get; }
        GameObject GridPlaceItemPrefab { get; }
        float TimeWaitBeforeTransitionScene { get; }
        /// <summary>
        /// Callers can write these six, so highlight, tooltip and selection state is shared with
        /// whoever drives the slots.
        /// </summary>
        bool CanHighlightTemporaryPosition { get; set; }
        bool LockHighlight { get; set; }
        bool IsShowingTooltip { get; set; }
        InventoryItemData ItemData { get; set; }
        int CurrentTemporaryPosition { get; set; }
        GameObject CurrentGridPlaceItem { get; set; }

        bool HaveOtherTemporaryWeapon();
        /// <summary>
        /// Both out values are set along with the bool, so one call yields all three.
        /// </summary>
        bool CheckInRangeInventoryTemporary(InstancedItem instancedItem, Vector3 position, out int positionIndex, out bool revertToOrigin);
        void CreateGridCell(InstancedItem item);
        int CreateItemAtTemporaryPosition(InstancedItem item, int index, Vector3 scale);
        void RemoveItem(GameObject item, float delayTime = 0f, bool addMoney = false);
        void ClearAllPosition();
        void EnableGridCell();
        void DisableGridCell();
        void EmitEnableHighlight();
        void EmitDisableHighlight();
        /// <summary>
        /// Returns an IEnumerator, so a caller runs it with StartCoroutine or by iterating it.
        /// </summary>
        IEnumerator FlickerHighlight(float time);
        void PlayItemErrorFeedback();
        void SetWeaponDissolve();
        void ResetTransformPosition();
        void HandleOnExpansion();
    }
}
