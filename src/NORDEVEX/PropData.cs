using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One kind of prop SpawnPropManager scatters over a room, under a child named name: either on
    /// the noise grid (Perlin) or as physics props, picking among propPrefabsData by chance.
    /// limitNumber is the (min, max exclusive) count; (0, 0) means no cap on the noise grid.
    /// </summary>
    [Serializable]
    public struct PropData
    {
        public string name;
        public SpawnPattern spawnPattern;
        public PositionSpawnPattern positionSpawnPattern;
        public NoiseSetting noiseSetting;
        public List<PropPrefabData> propPrefabsData;
        public Vector2Int limitNumber;
        /// <summary>
        /// Width of the band along the walls used by the Edge pattern.
        /// </summary>
        public Vector2 jitterSpawnNearEdge;
        /// <summary>
        /// Lets the map handler recolour the spawned props.
        /// </summary>
        public bool modColor;

        [Serializable]
        public class PropPrefabData
        {
            public GameObject propPrefab;
            public PropType propType;
            /// <summary>
            /// Weight of this prefab in the roll.
            /// </summary>
            public int chance = 1;
            /// <summary>
            /// Space the prop keeps clear around itself; 0 blocks nothing.
            /// </summary>
            public float radius;
            public Vector3 offsetPosition;
            public Vector3 offsetRotation;
            public bool instantiateEntity;
        }
    }
}
