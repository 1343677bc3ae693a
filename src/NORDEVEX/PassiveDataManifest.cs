using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every passive upgrade, looked up by ID.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Passive/PassiveDataManifest")]
    public class PassiveDataManifest : ScriptableObject
    {
        public List<PassiveData> list = new List<PassiveData>();

        /// <summary>
        /// The passive with the ID, or null.
        /// </summary>
        public PassiveData GetData(PassiveID passiveID)
        {
            return list.Find(x => x != null && x.passiveID == passiveID);
        }

        /// <summary>
        /// A new list of the passives shown in the upgrade screen, in manifest order.
        /// </summary>
        public List<PassiveData> CreatePassiveListForPowerUps()
        {
            return list.FindAll(x => x != null);
        }
    }
}
