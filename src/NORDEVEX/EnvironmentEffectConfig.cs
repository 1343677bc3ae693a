using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A particle effect laid over the whole floor: it covers the room plus padding and emits
    /// particleRate per square unit each second.
    /// </summary>
    [Serializable]
    public class EnvironmentEffectConfig
    {
        public GameObject prefab;
        public float padding;
        public float particleRate;
    }
}
