using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An unlockable feature, as a quest reward.
    /// </summary>
    [CreateAssetMenu(menuName = "CollectorSystem/Feature")]
    public class FeatureData : UnlockableScriptableObject
    {
        public FeatureID featureID;
        /// <summary>Shown when the feature's term is missing.</summary>
        public string featureName;
    }
}
