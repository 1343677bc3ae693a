/*
 * Interface for a level-up flow started with points and a target grid, with begin and finish
 * events and a Hide call.
 */
using UnityEngine;

namespace NORDEVEX.UI
{
    public interface ILevelUpProvider
    {
        event System.Action OnBeginLevelUp;
        event System.Action OnFinishLevelUp;
        void Hide();
        void BeginLevelUp(int points, InventoryGrid targetInventoryGrid);
    }
}
