using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The wall, door or window of a grid cell. Only the anchor cell of a multi-cell piece holds
    /// the prefab; the other cells are marked placed with no prefab.
    /// </summary>
    [Serializable]
    public struct MajorPiece
    {
        public PieceID pieceID;
        public GameObject piecePrefab;
        public bool placed;
        public PlacePosition side;
        public TransformData transformData;
        public PlaceOption placeOption;
        public List<DecorPlaceOptionType> decorPlaceOptionType;
    }
}
