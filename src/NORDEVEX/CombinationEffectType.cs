namespace NORDEVEX
{
    /// <summary>
    /// Direction of a combination rule: EffectOnOtherItems (0) gives the rule's power-ups to the
    /// owner for each matching neighbour in its mask; ReceiveEffectFromOtherItems gives them to a
    /// matching item lying inside the owner's mask. The joint-bonus names are other names of the
    /// same two directions.
    /// </summary>
    public enum CombinationEffectType
    {
        EffectOnOtherItems = 0,
        ReceiveEffectFromOtherItems = 1,

        WillTakeJointBonus = EffectOnOtherItems,
        WillGiveJointBonus = ReceiveEffectFromOtherItems
    }
}
