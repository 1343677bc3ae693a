using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// How a placed piece is offset, turned and scaled in its cell, its size in cells, and how it
    /// blocks enemies and other spawns.
    /// </summary>
    [Serializable]
    public struct TransformData
    {
        public Vector3 offsetPosition;
        public Vector3 offsetRotate;
        /// <summary>
        /// Up to this many degrees on each axis are added at random.
        /// </summary>
        public Vector3 randomRotate;
        public Vector3 scale;
        public Vector3Int size;
        public bool enemyAvoid;
        public bool avoidSpawnEnemy;
        public BlockShape blockShape;
        /// <summary>
        /// Also create the piece as an entity.
        /// </summary>
        public bool instanEntityAndObj;
        /// <summary>
        /// Keep props and chests off the piece's volume.
        /// </summary>
        public bool avoidInstanCorrupt;
    }
}
