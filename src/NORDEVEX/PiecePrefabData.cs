using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One prefab choice for a map piece: its weight, where it may go, its size in cells and how it
    /// is placed. A struct, so a copy can be edited without touching the asset.
    /// </summary>
    [Serializable]
    public struct PiecePrefabData
    {
        public GameObject prefab;
        /// <summary>
        /// When set, one of prefabs is picked at random in place of prefab.
        /// </summary>
        public bool haveMorePrefabs;
        public List<GameObject> prefabs;
        public GameObject entityPrefab;
        public int chance;
        public List<PlacePosition> placePositions;
        /// <summary>
        /// Cells covered; zero means one cell with no reservation.
        /// </summary>
        public Vector3Int size;
        /// <summary>
        /// How many copies a Border floor piece gets.
        /// </summary>
        public int target;
        public Vector3 offsetPosition;
        public Vector3 offsetRotate;
        public bool enemyAvoid;
        public bool avoidSpawnEnemy;
        public BlockShape blockShape;
        public PlaceOption placeOption;
        public List<DecorPlaceOptionType> decorPlaceOptionType;
        public bool instanEntityAndObj;
        public bool avoidInstanCorrupt;

        /// <summary>
        /// True when any of this prefab's place positions is in the given list.
        /// </summary>
        public bool HasPlacePosition(List<PlacePosition> positions)
        {
            if (placePositions == null || positions == null)
            {
                return false;
            }

            foreach (PlacePosition position in placePositions)
            {
                if (positions.Contains(position))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
