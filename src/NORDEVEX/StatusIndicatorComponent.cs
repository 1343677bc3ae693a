using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// State of a status VFX entity: once its host is gone it is cleaning, and is destroyed after
    /// a short timer.
    /// </summary>
    public struct StatusIndicatorComponent : IComponentData
    {
        public bool isCleaning;
        public float timer;
    }
}
