using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Room size rules for generated levels. Sizes count 4-unit tiles per side: a base size of 4
    /// is a 16x16 room.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/GameMasterConfiguration")]
    public class GameMasterConfiguration : ScriptableObject
    {
        [SerializeField] private int defaultRoomBaseSize = 4;
        /// <summary>
        /// The first rule whose level range covers a level applies to it; a level without a rule
        /// gets a square room of the default base size.
        /// </summary>
        [SerializeField] private List<RoomSizeRule> roomSizeRules = new List<RoomSizeRule>();

        public int GetRoomBaseSize(int level)
        {
            RoomSizeRule rule = FindRule(level);
            return rule != null ? rule.baseSize : defaultRoomBaseSize;
        }

        /// <summary>
        /// Every (x, y) whose sides are each within sizeVariance of the base size, at least 1, and
        /// differ from each other by at most maxSideDifference. For example base 4, variance 1 and
        /// difference 1 give 3x3, 3x4, 4x3, 4x4, 4x5, 5x4 and 5x5.
        /// </summary>
        public List<Vector2Int> GetAllValidRoomDimensions(int roomBaseSize, int level)
        {
            RoomSizeRule rule = FindRule(level);
            int variance = rule != null ? Mathf.Max(0, rule.sizeVariance) : 0;
            int maxSideDifference = rule != null ? Mathf.Max(0, rule.maxSideDifference) : 0;

            List<Vector2Int> dimensions = new List<Vector2Int>();
            for (int x = roomBaseSize - variance; x <= roomBaseSize + variance; x++)
            {
                for (int y = roomBaseSize - variance; y <= roomBaseSize + variance; y++)
                {
                    if (x >= 1 && y >= 1 && Mathf.Abs(x - y) <= maxSideDifference)
                    {
                        dimensions.Add(new Vector2Int(x, y));
                    }
                }
            }
            return dimensions;
        }

        private RoomSizeRule FindRule(int level)
        {
            return roomSizeRules.Find(x => x.levelMin <= level && x.levelMax >= level);
        }

        [Serializable]
        public class RoomSizeRule
        {
            public int levelMin;
            public int levelMax;
            public int baseSize = 4;
            public int sizeVariance;
            public int maxSideDifference;
        }
    }
}
