using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A side room built around the main room on one side. A struct, so a patched copy leaves the
    /// map asset unchanged.
    /// </summary>
    [Serializable]
    public struct EnvironmentMapData
    {
        public PlacePosition side;
        public MapPiecesData extraMapData;
        public Vector3 offsetPosition;
        public int tileSize;
        public int numbersHeight;
        public int numbersDeep;
        /// <summary>
        /// Draw the room size between minRoomSize and maxRoomSize instead of using the main room's.
        /// </summary>
        public bool randomSize;
        public Vector2Int minRoomSize;
        public Vector2Int maxRoomSize;
        /// <summary>
        /// Stretch the room to span the neighbouring side rooms as well.
        /// </summary>
        public bool scaleSize;
        public bool scaleFollowMainMapSizeX;
        public bool scaleFollowMainMapSizeZ;
    }
}
