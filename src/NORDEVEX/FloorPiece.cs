using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The floor tile or elevator of a grid cell. entityPrefab, when set, is converted in place
    /// of piecePrefab.
    /// </summary>
    [Serializable]
    public struct FloorPiece
    {
        public PieceID pieceID;
        public GameObject piecePrefab;
        public GameObject entityPrefab;
        public bool placed;
        public Vector3Int size;
        public TransformData transformData;
    }
}
