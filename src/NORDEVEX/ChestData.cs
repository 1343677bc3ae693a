using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// What ChestSpawner keeps for one chest entity: its GameObject collider and whether it has
    /// already played its distortion.
    /// </summary>
    [Serializable]
    public struct ChestData
    {
        public GameObject chestCollider;
        public bool hadDistorted;
    }
}
