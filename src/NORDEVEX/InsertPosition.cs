using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A free place found for an item: the grid origin and the facing it fits in.
    /// </summary>
    public class InsertPosition
    {
        public Vector2Int position;
        public Dir dir;
    }
}
