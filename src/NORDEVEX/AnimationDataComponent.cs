using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// The frame animation a unit plays, as handed out by AnimatorSystem.GetAnimationDataDescription.
    /// </summary>
    public struct AnimationDataComponent : IComponentData
    {
        public FrameAnimationData animationDataRef;
    }
}
