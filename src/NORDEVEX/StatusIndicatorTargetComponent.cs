using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// The entity a status VFX follows.
    /// </summary>
    public struct StatusIndicatorTargetComponent : IComponentData
    {
        public Entity hostEntity;
        public bool isEnemy;
        /// <summary>Set when the host is a breakable prop.</summary>
        public bool isBreakle;
    }
}
