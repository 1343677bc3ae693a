/*
 * Slot states. Occupied and Equipped are aliases equal to Used and ArmoryItemUnlocked, so each
 * pair compares equal.
 */
using UnityEngine;

namespace NORDEVEX
{
    public enum SlotState
    {
        Free,
        Used,
        Locked,
        TemporaryHighlight,
        ArmoryItemUnlocked,
        Occupied = Used,
        Equipped = ArmoryItemUnlocked
    }
}
