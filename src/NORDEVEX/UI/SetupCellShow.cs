/*
 * Serializable toggles for showing a cell: slide with an inverse side, scale, and fade with a flag
 * for each edge.
 */
using System;

namespace NORDEVEX.UI
{
    [Serializable]
    public struct SetupCellShow
    {
        public bool useSlide;
        public bool inverseSide;

        public bool useScale;

        public bool useFade;
        public bool leftFade;
        public bool rightFade;
        public bool topFade;
        public bool bottomFade;
    }
}
