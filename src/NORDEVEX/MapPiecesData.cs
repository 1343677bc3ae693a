using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The pieces one room is built from, the weights of its data sets and the chance to keep each
    /// kind of light on.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/MapPiecesData")]
    public class MapPiecesData : ScriptableObject
    {
        /// <summary>
        /// The chance that a light of this importance stays on.
        /// </summary>
        [Serializable]
        public class LightImportanceInfo
        {
            public LightImportance lightImportance;
            public float chance = 1f;
        }

        public string mapName;
        public List<PieceData> mapPiecesData = new List<PieceData>();
        public List<DataSetChance> setChanceData = new List<DataSetChance>();
        public List<LightImportanceInfo> lightImportanceInfos = new List<LightImportanceInfo>();

        /// <summary>
        /// True when every piece that has sets has one with this ID, so the room can be built from
        /// that set alone.
        /// </summary>
        public bool ContainSetData(int setID)
        {
            bool found = false;
            foreach (PieceData pieceData in mapPiecesData)
            {
                bool hasSets = (pieceData.prefabsDataSet != null && pieceData.prefabsDataSet.Count > 0) ||
                               (pieceData.decorPrefabsDataSet != null && pieceData.decorPrefabsDataSet.Count > 0);
                if (!hasSets)
                {
                    continue;
                }

                bool hasSet = (pieceData.prefabsDataSet != null && pieceData.prefabsDataSet.Exists(x => x.setID == setID)) ||
                              (pieceData.decorPrefabsDataSet != null && pieceData.decorPrefabsDataSet.Exists(x => x.setID == setID));
                if (!hasSet)
                {
                    return false;
                }

                found = true;
            }

            return found;
        }

        public bool ContainID(PieceID pieceID)
        {
            return mapPiecesData.Exists(x => x.pieceID == pieceID);
        }

        /// <summary>
        /// The first piece with this ID; an empty piece when there is none, so check ContainID first.
        /// </summary>
        public PieceData GetPieceDataByID(PieceID pieceID)
        {
            return mapPiecesData.Find(x => x.pieceID == pieceID);
        }
    }
}
