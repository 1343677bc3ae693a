/*
 * Plain struct holding a grid cell, a facing Dir and a count.
 */
using UnityEngine;

namespace NORDEVEX
{
    public struct ItemPos
    {
        public Vector2Int pos;

        public Dir dir;

        public int count;
    }
}
