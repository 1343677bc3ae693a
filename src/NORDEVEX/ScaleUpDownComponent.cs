using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A scale pulse run by the AnimatorSystem while canScale: from startScaleValue up to
    /// maxScale times it over duration (scaleUp), then back down, eased by scalePattern.
    /// scaleValueTemp holds the scale applied last.
    /// </summary>
    public struct ScaleUpDownComponent : IComponentData
    {
        public bool canScale;
        public bool scaleUp;
        public ScalePattern scalePattern;
        public float3 startScaleValue;
        public float3 scaleValueTemp;
        public float currentTime;
        /// <summary>Seconds of each half of the pulse; 0 reads as 0.5.</summary>
        public float duration;
        /// <summary>Peak scale factor; 0 reads as 1.2.</summary>
        public float maxScale;
    }
}
