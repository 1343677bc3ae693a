using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// The decor rules of a piece for one data set.
    /// </summary>
    [Serializable]
    public struct PieceDecorPrefabDataSet
    {
        public int setID;
        public List<PieceDecorPrefabData> piecesDecorPrefabData;
    }
}
