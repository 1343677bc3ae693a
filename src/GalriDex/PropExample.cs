/*
 * Prop kinds plus IK goal enums where LeftHand is 0, unlike CastHand, so convert between them by
 * name, not by number.
 */
using UnityEngine;

namespace GalriDex
{
    public enum PropType
    {
        Spear,
        Knife,
        Tomahawk
    }

    public enum VillagerIKGoal
    {
        LeftHand,
        RightHand
    }

    public enum SoldierIKGoal
    {
        LeftHand,
        RightHand
    }
}
