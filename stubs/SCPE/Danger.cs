// Stand-in for SCPE.Danger: the danger vignette effect's settings in a volume profile (draws nothing).
using UnityEngine.Rendering;

namespace SCPE
{
    public class Danger : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);

        public ClampedFloatParameter size = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
