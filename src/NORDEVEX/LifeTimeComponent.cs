using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Time left before the UCCleanSystem removes the entity. keepAlive holds the countdown;
    /// forceClean removes it now. cleanType LerpScale shrinks it out over cleanDuration first, and
    /// useDifferentClean sinks it into the ground instead.
    /// </summary>
    public struct LifeTimeComponent : IComponentData
    {
        public float lifetime;
        public float totalLifetime;
        public bool keepAlive;
        public bool forceClean;
        public bool useDifferentClean;
        public CleanType cleanType;

        public bool cleaning;
        public float cleanTimer;
    }
}
