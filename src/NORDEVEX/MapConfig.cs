using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The layout and size of one level's floor. A struct, so an edited copy leaves the level asset
    /// unchanged until it is written back.
    /// </summary>
    [Serializable]
    public struct MapConfig
    {
        public MapData mapData;
        /// <summary>
        /// The main room in world units, x along world x and y along world z.
        /// </summary>
        public Vector2Int roomSize;
        public Vector3 offsetPosition;
        public int tileSize;
        public int numbersHeight;
        public int numbersDeep;
        /// <summary>
        /// The margin kept between the hero and each edge of the room.
        /// </summary>
        public Vector2 jitterClampHeroPos;
    }
}
