// Stand-in for SCPE.Overlay: the screen overlay effect's settings in a volume profile (draws nothing).
using UnityEngine.Rendering;

namespace SCPE
{
    public class Overlay : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
