using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// Everything placed in one grid cell of a room.
    /// </summary>
    [Serializable]
    public struct PositionData
    {
        public MajorPiece majorPiece;
        public FloorPiece floorPiece;
        public List<MinorPiece> minorPieces;
    }
}
