using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A level's chest schedule: numbersChest is the (min, max exclusive) count rolled per level,
    /// spawned inside the window that starts at timeStartSpawnChest and lasts durationSpawnChest,
    /// at progress points weighted by animationCurve over 0..1 of that window.
    /// </summary>
    [Serializable]
    public struct ChestConfig
    {
        public Vector2Int numbersChest;
        public float timeStartSpawnChest;
        public float durationSpawnChest;
        public AnimationCurve animationCurve;
    }
}
