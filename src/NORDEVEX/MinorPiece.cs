using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A decor or pit piece added to a grid cell; a cell may hold several.
    /// </summary>
    [Serializable]
    public struct MinorPiece
    {
        public PieceID pieceID;
        public GameObject piecePrefab;
        public PlacePosition side;
        public TransformData transformData;
        public DecorPlaceOption decorPlaceOption;
        /// <summary>
        /// Give the instance its own copy of the prefab's material.
        /// </summary>
        public bool useInstanceMaterial;
    }
}
