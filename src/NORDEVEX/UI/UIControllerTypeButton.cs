using System;
using System.Collections.Generic;

namespace NORDEVEX.UI
{
    /// <summary>
    /// A controller prompt: its kind (which also names its label) and its images.
    /// </summary>
    [Serializable]
    public class UIControllerTypeButton
    {
        public TypeUIControllerButton type;
        public List<SpriteButton> sprites = new List<SpriteButton>();
    }
}
