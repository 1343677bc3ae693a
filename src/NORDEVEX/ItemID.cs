namespace NORDEVEX
{
    /// <summary>
    /// Identifies an item kind. None is 0, the "no item" default; saves store the name, not the
    /// number. The other names are the ids the game refers to in code.
    /// </summary>
    public enum ItemID
    {
        None = 0,
        Test,
        ItemNil,
        WarriDumb,
        UniqueWarriDumb,
        TimeToTakeRest,
        EmptyStarterStuff,
        RandomStartingItems,
        RandomMainWeapon
    }
}
