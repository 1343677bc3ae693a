using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Timing of a trap entity placed by the map: it acts for durationAct seconds every cooldown
    /// seconds, its first action delayed by up to randomTimeStart when randActiveWhenSpawn is set.
    /// </summary>
    public struct TrapComponent : IComponentData
    {
        public TrapID trapID;
        public float posYOffsetWhenSpawn;
        public bool randActiveWhenSpawn;
        public float randomTimeStart;
        public float cooldown;
        public float durationAct;
    }
}
