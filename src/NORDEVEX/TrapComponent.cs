using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Timing of a trap entity placed by the map: it acts for durationAct seconds, then rests for
    /// cooldown seconds, its first action delayed by up to randomTimeStart when randActiveWhenSpawn
    /// is set (CastingSystem runs it). started, acting and timer are its running state.
    /// </summary>
    public struct TrapComponent : IComponentData
    {
        public TrapID trapID;
        public float posYOffsetWhenSpawn;
        public bool randActiveWhenSpawn;
        public float randomTimeStart;
        public float cooldown;
        public float durationAct;
        public bool started;
        public bool acting;
        /// <summary>
        /// Seconds left of the current action or rest.
        /// </summary>
        public float timer;
    }
}
