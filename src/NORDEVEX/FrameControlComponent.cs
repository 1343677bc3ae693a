using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Playback speed of the animation tracks: x master, y skill track, z upper body. The
    /// AnimatorSystem plays at x (1 when unset) and puts all tracks back to 1 when the state changes.
    /// </summary>
    public struct FrameControlComponent : IComponentData
    {
        public float3 trackSpeeds;
    }
}
