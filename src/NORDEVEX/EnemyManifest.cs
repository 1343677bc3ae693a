using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every enemy type of the game, looked up by id.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/EnemyManifest")]
    public class EnemyManifest : ScriptableObject
    {
        public List<EnemyData> list = new List<EnemyData>();

        /// <summary>
        /// The first entry with this id, or null when the manifest has none.
        /// </summary>
        public EnemyData GetData(EnemyID enemyID)
        {
            return list.Find(x => x != null && x.enemyID == enemyID);
        }

        public List<EnemyID> GetAllEnemyIDs()
        {
            List<EnemyID> ids = new List<EnemyID>();
            foreach (EnemyData data in list)
            {
                if (data != null && !ids.Contains(data.enemyID))
                {
                    ids.Add(data.enemyID);
                }
            }
            return ids;
        }
    }
}
