using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The muzzle flash prefab played for a muzzle id; duration is measured from the prefab at
    /// start.
    /// </summary>
    [Serializable]
    public class MuzzleEffect
    {
        public MuzzleID muzzleID;
        public GameObject prefab;
        [NonSerialized] public float duration;
    }
}
