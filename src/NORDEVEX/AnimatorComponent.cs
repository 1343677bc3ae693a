using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// The frame animator of a unit, run by the AnimatorSystem over its AnimationDataComponent.
    /// Setting isTriggering with triggerState switches state; nextState is where the current state
    /// goes when it ends. discard turns the animator off.
    /// </summary>
    public struct AnimatorComponent : IComponentData
    {
        /// <summary>False until the AnimatorSystem has entered the initial state.</summary>
        public bool init;
        public bool discard;
        public bool overrideInitialState;
        public AnimStateID initialState;

        public bool isTriggering;
        public AnimStateID triggerState;
        /// <summary>Frame, counted from the state's first frame, at which a triggered state starts.</summary>
        public float triggerFrame;

        public AnimStateID currentState;
        public AnimStateID nextState;
        /// <summary>Frames played in the current state.</summary>
        public float stateFrame;
        /// <summary>Absolute frame shown, within the animation's frame range.</summary>
        public float currentFrame;
    }
}
