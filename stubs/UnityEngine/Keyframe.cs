// Stand-in for UnityEngine.Keyframe (one key of an AnimationCurve), members that src/ calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }

        /// <summary>Slope (value per unit of time) arriving at the key.</summary>
        public float inTangent { get; set; }

        /// <summary>Slope (value per unit of time) leaving the key.</summary>
        public float outTangent { get; set; }
    }
}
