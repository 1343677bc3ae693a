// Stand-in for SCPE.Transition: the screen transition effect's settings (progress and gradient texture) in a volume profile (draws nothing).
using UnityEngine;
using UnityEngine.Rendering;

namespace SCPE
{
    public class Transition : VolumeComponent
    {
        public ClampedFloatParameter progress = new ClampedFloatParameter(0f, 0f, 1f);

        public VolumeParameter<Texture> gradientTex = new VolumeParameter<Texture>();
    }
}
