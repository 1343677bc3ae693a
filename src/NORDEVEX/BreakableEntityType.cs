namespace NORDEVEX
{
    /// <summary>
    /// What a broken prop drops. Danger pickups get an ECS ground indicator, other pickups a
    /// loot ray.
    /// </summary>
    public enum BreakableEntityType
    {
        ItemPickUp,
        ItemPickUpDanger
    }
}
