/*
 * Serializable pair of a passive ID and the upgrade level applied to it.
 */
using UnityEngine;
using UnityEngine.Serialization;
using NORDEVEX.UI;

namespace NORDEVEX 
{
    [System.Serializable]
    public class GlobalPassiveUpgrade
    {
        public PassiveID passiveID;
        public int upgradeLevel;
    }
}
