using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The grid of one generated room, keyed by (x along width, y along length, z level), and the
    /// objects instantiated from it.
    /// </summary>
    public class RoomData
    {
        public Dictionary<Vector3, PositionData> positionData;
        /// <summary>
        /// RandomRoom decor, keyed by local points rather than grid cells.
        /// </summary>
        public Dictionary<Vector3, PositionData> decorRandomInsideRoomPositionData;
        public List<Vector3> listPositionHavePlacedMajorPiece;
        /// <summary>
        /// Points already taken by chests spawned in the room.
        /// </summary>
        public List<Vector3> listPositionRandomInRoom;
        public Dictionary<PieceKey, GameObject> activeObjects;
    }
}
