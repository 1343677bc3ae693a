using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The controller prompts by button layout, then inventory state, then region.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/UI Controller/UIControllerManifest")]
    public class UIControllerManifest : ScriptableObject
    {
        /// <summary>
        /// The prompts of one button layout. A struct, so a lookup that finds nothing gives an
        /// entry with a null list.
        /// </summary>
        [Serializable]
        public struct ControllerMapEntry
        {
            public ControllerMapType type;
            public List<UIInventoryState> listInventoryState;
        }

        public List<ControllerMapEntry> list = new List<ControllerMapEntry>();
    }
}
