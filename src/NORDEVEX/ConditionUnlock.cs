namespace NORDEVEX
{
    /// <summary>
    /// How an armory item is unlocked; None is another name of NoUnlock (no condition).
    /// </summary>
    public enum ConditionUnlock
    {
        NoUnlock = 0,
        /// <summary>A number of unlocked items is required.</summary>
        UnlockItemRequire = 1,
        /// <summary>A number of unlocked items with a tag is required.</summary>
        UnlockItemRequireWithTag = 2,
        /// <summary>Unlocked by a quest (imported condition), never by purchase.</summary>
        ImportUnlockCondition = 3,
        /// <summary>Shows a custom message as the requirement.</summary>
        CustomMessage = 4,
        NumberItemRarity = 5,
        NumberItemTag = 6,

        None = NoUnlock
    }
}
