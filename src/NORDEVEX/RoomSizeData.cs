/*
 * Serializable pairing of a PlacePosition side with an integer room size.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct RoomSizeData
    {
        public PlacePosition side;
        public Vector2Int roomSize;
    }
}
