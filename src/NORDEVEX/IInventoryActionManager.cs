using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public interface IInventoryActionManager
    {
        public void BeginCombineAction(GridPlacedItem placedItem); // when we combine two items together
        /// <summary>
        /// Called for a click on an item already in the grid, as opposed to the combine action
        /// started above.
        /// </summary>
        void HandlePlacedItemClick(GridPlacedItem placedItem);
    }
}
