// Stand-in for UnityEngine.GradientAlphaKey (an alpha key of a Gradient), kept for the Gradient that src/ evaluates.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }
}
