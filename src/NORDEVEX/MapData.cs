using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A floor layout: the main room, the side rooms around it and the effects over it.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/MapData")]
    public class MapData : ScriptableObject
    {
        public MapPiecesData mainMapData;
        public List<EnvironmentMapData> extraMapDatas = new List<EnvironmentMapData>();
        public List<EnvironmentEffectConfig> environmentEffects = new List<EnvironmentEffectConfig>();

        /// <summary>
        /// The first side room on this side; an empty one when there is none.
        /// </summary>
        public EnvironmentMapData GetExtraMapDataBySide(PlacePosition side)
        {
            return extraMapDatas.Find(x => x.side == side);
        }
    }
}
