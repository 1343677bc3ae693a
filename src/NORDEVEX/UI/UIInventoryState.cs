using System;
using System.Collections.Generic;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The prompts of one inventory screen state, per region. A struct, so a lookup that finds
    /// nothing gives an entry with a null list.
    /// </summary>
    [Serializable]
    public struct UIInventoryState
    {
        public InventoryState type;
        public List<UIControllerState> listControllerState;
    }
}
