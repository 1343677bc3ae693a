/*
 * Grid cell position paired with its count of adjacent unlocked cells.
 */
using FlexFramework.Excel;
using UnityEngine;

namespace NORDEVEX.UI
{
    public struct GridPositionInfo
    {
        public Vector2Int position;
        public int adjacentUnlockedCells;
    }
}
