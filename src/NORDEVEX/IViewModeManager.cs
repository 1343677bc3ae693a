using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The camera views: following the hero, the inventory view and the armory view.
    /// </summary>
    public interface IViewModeManager
    {
        /// <summary>The transform of the default (following) camera.</summary>
        Transform CameraDefault { get; }
        void SwitchToViewMode(ViewMode viewMode);
        void SwitchToArmoryMode(Transform followTransform);
    }
}
