using System;
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Builds and clears a floor from its level data, and answers queries on the built rooms.
    /// </summary>
    public interface IMapGenerator
    {
        event Action<Entity, FloorPiece> OnEntityInitiated;

        Dictionary<GameObject, RoomData> RoomsDataDict { get; }
        GameObject MainMapObject { get; }

        void GenerateMap(LevelData levelData, Transform mapTransform);
        void ClearMap(Transform mapTransform);
        void SetHandler(IMapGeneratorHandler handler);
        bool GetElevatorKey(out Vector3 elevatorKey);
        GameObject GetInstancedPieceData(PieceKey pieceKey);
        List<PieceKey> GetMainFloorObjects(out Dictionary<PieceKey, Transform> transformMap);
    }
}
