using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One decor rule of a room: where and how its weighted prefabs are spread.
    /// </summary>
    [Serializable]
    public class PieceDecorPrefabData
    {
        /// <summary>
        /// The cells of an Interval rule: every step cells inside the box of size from
        /// startIndexPosition, on each level in heightIndexNumbers.
        /// </summary>
        [Serializable]
        public struct PieceDecorIntervalWithConditionTypeData
        {
            public Vector2Int startIndexPosition;
            public Vector2Int size;
            public Vector2Int step;
            public List<int> heightIndexNumbers;
        }

        public DecorPlacePosition decorPlacePosition;
        public DecorGenerateType decorGenerateType;
        public List<DecorPrefabChance> prefabs;
        public TransformData pieceDecorData;
        /// <summary>
        /// The levels decor may take, clamped to the room's wall height.
        /// </summary>
        public Vector2Int heightRangeCondition;
        /// <summary>
        /// Also place on the far corner cell of each wall.
        /// </summary>
        public bool generateLastIndexPosition;
        public List<PlacePosition> placePositions;
        public List<PlacePosition> placePositionsInsideRoom;
        public DecorPlaceOptionType decorPlaceOptionType;
        public DecorPlaceOption decorPlaceOption;
        /// <summary>
        /// The count range of Random and RandomRoom decor, y exclusive.
        /// </summary>
        public Vector2Int number;
        public PieceDecorPermanentTypeData pieceDecorPermanentTypeData;
        public PieceDecorIntervalWithConditionTypeData pieceDecorIntervalWithConditionTypeData;
    }
}
