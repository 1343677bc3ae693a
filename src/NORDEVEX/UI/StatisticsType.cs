/*
 * Eight run statistics, numbered implicitly from FloorReached at 0 to Stage at 7.
 */
using FlexFramework.Excel;
using TMPro;
using UnityEngine;

namespace NORDEVEX.UI
{
    public enum StatisticsType
    {
        FloorReached,
        InventoryExpanded,
        GoldEarned,
        EnemyDefeated,
        TotalDamage,
        Difficulty,
        Runtime,
        Stage,
    }
}
