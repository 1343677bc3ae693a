using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// A ground marker, cleaned by the UCCleanSystem: a positive time counts down and then puts it
    /// into destroyState, where it fades for transitionTime before it is destroyed.
    /// </summary>
    public struct IndicatorComponent : IComponentData
    {
        public IndicatorStates state;
        public float time;
        public float transitionTime;
    }
}
