/*
 * Serializable pair of a poison ECS entity and the position to spawn it.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PoisonCloudSpawnData
    {
        public Unity.Entities.Entity poisonEntity;
        public Vector3 position;
    }
}
