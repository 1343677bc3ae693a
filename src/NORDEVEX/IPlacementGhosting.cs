/*
 * Interface for dragging a grid item: setup from a mouse position, ghost updates by Dir, finish,
 * and an outside-grid flag.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IPlacementGhosting
    {
        void SetupDrag(Vector3 mousePos);
        void FinishDrag();
        void UpdateGhosting(Dir dir);
        UI.GridPlacedItem CurrentGhostingItem { get; }
        bool IsItemOutsideGrid { get; set; }
    }
}
