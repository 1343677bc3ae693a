using System;

namespace NORDEVEX
{
    /// <summary>
    /// Which cells around an item a combination rule reaches: the whole grid (any), the diagonal
    /// and side neighbours, or the full rows and columns the item spans.
    /// </summary>
    [Serializable]
    public class GridMatchingMask
    {
        public bool any;
        public bool adjacent;
        public bool diagonal;
        public bool row;
        public bool column;
    }
}
