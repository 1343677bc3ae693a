using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One piece a broken prop turns into, placed at offsetPosition local to the prop.
    /// </summary>
    [Serializable]
    public struct BreakPieceData
    {
        public GameObject piecePrefab;
        public Vector3 offsetPosition;
    }
}
