using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The prop kinds SpawnPropManager scatters over each room, in spawn order.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/SpawnPropData")]
    public class SpawnPropData : ScriptableObject
    {
        public List<PropData> spawnData = new List<PropData>();
    }
}
