using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One kind of piece in a room's data, with its prefab and decor sets per data set ID.
    /// </summary>
    [Serializable]
    public struct PieceData
    {
        public PieceID pieceID;
        public List<PiecePrefabDataSet> prefabsDataSet;
        public List<PieceDecorPrefabDataSet> decorPrefabsDataSet;
        public int numbersDoor;
        public int numberWindow;
        /// <summary>
        /// The wall levels windows may take.
        /// </summary>
        public Vector2Int heightRangeCondition;

        /// <summary>
        /// The prefab set with this ID, or the first set when none has it; an empty set when the
        /// piece has none.
        /// </summary>
        public PiecePrefabDataSet GetPiecePrefabDataSet(int setID)
        {
            if (prefabsDataSet == null || prefabsDataSet.Count == 0)
            {
                return new PiecePrefabDataSet { setID = setID, piecesPrefabData = new List<PiecePrefabData>() };
            }

            int index = prefabsDataSet.FindIndex(x => x.setID == setID);
            return prefabsDataSet[index != -1 ? index : 0];
        }

        /// <summary>
        /// The decor set with this ID, or the first set when none has it; an empty set when the
        /// piece has none, so a room without decor gets none.
        /// </summary>
        public PieceDecorPrefabDataSet GetPieceDecorPrefabDataSet(int setID)
        {
            if (decorPrefabsDataSet == null || decorPrefabsDataSet.Count == 0)
            {
                return new PieceDecorPrefabDataSet { setID = setID, piecesDecorPrefabData = new List<PieceDecorPrefabData>() };
            }

            int index = decorPrefabsDataSet.FindIndex(x => x.setID == setID);
            return decorPrefabsDataSet[index != -1 ? index : 0];
        }
    }
}
