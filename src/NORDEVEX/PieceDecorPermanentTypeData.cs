using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Where Central decor goes: the room centre shifted by offsetWidthLenghtIndex cells, on level
    /// heightIndexPosition.
    /// </summary>
    [Serializable]
    public struct PieceDecorPermanentTypeData
    {
        public Vector2Int offsetWidthLenghtIndex;
        public int heightIndexPosition;
    }
}
