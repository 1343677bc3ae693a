using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// The prefab choices of a piece for one data set; numbersHeight is how many levels a wall
    /// of this set stacks.
    /// </summary>
    [Serializable]
    public struct PiecePrefabDataSet
    {
        public int setID;
        public int numbersHeight;
        public List<PiecePrefabData> piecesPrefabData;
    }
}
