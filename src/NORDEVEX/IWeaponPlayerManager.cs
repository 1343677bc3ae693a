namespace NORDEVEX
{
    /// <summary>
    /// The players of the hero's equipped weapons: rebuilt from the inventory.
    /// </summary>
    public interface IWeaponPlayerManager
    {
        void SynchronizeWeapons();
    }
}
