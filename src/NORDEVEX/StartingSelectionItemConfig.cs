using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// How an item's icon and illustration are laid out on the starting selection screen. A zero
    /// scale means "not set" and is shown as one.
    /// </summary>
    [Serializable]
    public class StartingSelectionItemConfig
    {
        public Vector2 iconPos;
        public Vector3 iconRotation;
        public Vector3 iconScale;
        public Vector2 imagePos;
        public Vector3 imageRotation;
        public Vector3 imageScale;
    }
}
