// Stand-in for UnityEngine.Rendering.Universal.ColorAdjustments: the colour grading effect's settings; grades nothing.
namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        /// <summary>The exposure in EV added after grading.</summary>
        public FloatParameter postExposure = new FloatParameter(0f);

        /// <summary>From -100 (grey) to 100 (doubled colour).</summary>
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
}
