using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Spawns the falling chests of a level and keeps their collider bookkeeping.
    /// </summary>
    public interface IChestSpawner
    {
        /// <summary>
        /// Chest entity to its collider and distortion state.
        /// </summary>
        Dictionary<Entity, ChestData> ChestData { get; }
        int CurrentNumberChest { get; set; }
        void AddPositionToAvoidCorrupt(Vector3 position, float radius, string name = " ");
        bool CanSpawn(Vector3 position, float radius, out Vector3 corruptPosition);
        void SpawnChestInMainRoom(int numbers, Vector4 mapLayout, GameObject key = null);
        void SpawnChest(Vector3 position, Quaternion rotation);
        void HandleOnClearMap();
    }
}
