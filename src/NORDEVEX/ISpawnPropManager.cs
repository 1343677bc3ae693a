using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Scatters the props of a room and keeps placed props apart.
    /// </summary>
    public interface ISpawnPropManager
    {
        void AddHandler(IMapGeneratorHandler handler);
        void AddPositionToAvoidCorrupt(Vector3 position, float radius, string propName = " ");
        void ClearProp();
        void SpawnPropRandomInMap(float4 mapLayout, Vector2 roomSize);
    }
}
