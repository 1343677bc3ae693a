using System;
using System.Collections.Generic;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The prompts shown while the cursor is in one inventory region. A struct, so a lookup that
    /// finds nothing gives an entry with a null list.
    /// </summary>
    [Serializable]
    public struct UIControllerState
    {
        public Region state;
        public List<UIControllerTypeButton> listTypeButton;
    }
}
