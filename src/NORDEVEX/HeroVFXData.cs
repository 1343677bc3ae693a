using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Material settings for the hero's second emission noise layer (the shield look).
    /// </summary>
    [Serializable]
    public class HeroVFXData
    {
        public bool enableEmissionNoise;
        public float noiseEmissionPower;
        [ColorUsage(true, true)] public Color noiseEmissionColor = Color.white;
        public float noiseSpeed;
    }
}
