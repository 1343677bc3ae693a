// Stand-in for UnityEngine.GradientColorKey (a colour key of a Gradient), kept for the Gradient that src/ evaluates.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }
}
