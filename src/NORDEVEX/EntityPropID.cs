namespace NORDEVEX
{
    /// <summary>
    /// Props that are spawned as entities. BreakablePropManager picks the break sound by range,
    /// so the breakable tiles stay between BreakableBarrel and BreakableFruitOrange and the paint
    /// props between BreakablePaintBandit and BreakablePaintRobot.
    /// </summary>
    public enum EntityPropID
    {
        Chest,
        BreakableBarrel,
        BreakableFruitOrange,
        BreakablePaintBandit,
        BreakablePaintRobot,
        ItemPropBombBarrel,
        PoisonCloud01,
        // The gold pickups, one per currency range of the EntityPropManifest.
        Gold01,
        Gold02
    }
}
