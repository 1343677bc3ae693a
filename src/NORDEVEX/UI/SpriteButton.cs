using System;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One image of a controller prompt: its sprite and tint.
    /// </summary>
    [Serializable]
    public class SpriteButton
    {
        public Sprite sprite;
        public Color colorStyle = Color.white;
    }
}
