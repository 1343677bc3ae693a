using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The colours one kind of element (tier text, grid cells, shop VFX) takes per item tier.
    /// </summary>
    [Serializable]
    public class TierScheme
    {
        /// <summary>
        /// Colours of one tier: the main colour and the background (inner) colour.
        /// </summary>
        [Serializable]
        public class TierColor
        {
            public ItemRarity tier;
            public Color colorPrimary = Color.white;
            public Color colorBackground = Color.white;
        }

        public List<TierColor> colors = new List<TierColor>();
    }
}
