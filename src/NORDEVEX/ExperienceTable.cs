/*
 * Stores the experience required for each level and the inventory points gained per level. Two
 * private helpers replace the whole table with generated data: one grows linearly and one grows
 * with i·log10(i+1).
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{ 
    [CreateAssetMenu(menuName = "Database/ExperienceTable", fileName = "ExperienceTable")]
    public class ExperienceTable : ScriptableObject
    {
        [System.Serializable]
        public struct LevelUpInfo
        {
            public double requiredExp;
            public int inventoryPoints;
        }
        /// <summary>
        /// One entry per level in order. Each entry holds the experience threshold and the
        /// inventory points awarded.
        /// </summary>
        public List<LevelUpInfo> expToLevelUpTable;

        /// <summary>
        /// Linear table. For example, a start of 100 and an increase of 50 give 100, 150, 200 and
        /// so on, each with invPoint points.
        /// </summary>
        private void GenerateFakeData(int totalLevel, int start, int increase, int invPoint)
        {
            expToLevelUpTable = new List<LevelUpInfo>();
            double runningRequiredExp = start;
            for (int i = 0; i < totalLevel; i++)
            {
                expToLevelUpTable.Add(new LevelUpInfo { requiredExp = runningRequiredExp, inventoryPoints = invPoint});
                runningRequiredExp += increase;
            }
        }
        
        private void GenerateFakeDataWithLogarithm(int totalLevel, int start, int increase, int invPoint)
        {
            expToLevelUpTable = new List<LevelUpInfo>();
            for (int i = 0; i < totalLevel; i++)
            {
                // Level 0 gets exactly start because log10(1) is 0. For example, with a start of
                // 100 and an increase of 10, index 9 gives 100 + 9·10·1 = 190. The result is
                // truncated to a whole number.
                double runningRequiredExp = start + (double)i * increase * Mathf.Log10(i + 1);
                expToLevelUpTable.Add(new LevelUpInfo { requiredExp = (int)runningRequiredExp , inventoryPoints = invPoint});
            }
            
        }
    }
}
