using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Receives each map object and prop right after it is instantiated, to restyle it.
    /// </summary>
    public interface IMapGeneratorHandler
    {
        void ProcessMapObject(GameObject gameObject, in MajorPiece majorPiece);
        void ProcessMapObject(GameObject gameObject, in FloorPiece floorPiece);
        void ProcessProp(GameObject gameObject, in PropData propData);
    }
}
