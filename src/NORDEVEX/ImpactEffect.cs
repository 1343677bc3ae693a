using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The effect prefab played for an impact type; duration is measured from the prefab at start.
    /// </summary>
    [Serializable]
    public class ImpactEffect
    {
        public ImpactType impactType;
        public GameObject prefab;
        [NonSerialized] public float duration;
    }
}
