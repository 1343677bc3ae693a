namespace NORDEVEX
{
    /// <summary>
    /// The players of the hero's equipped weapons: rebuilding them from the inventory and removing
    /// them.
    /// </summary>
    public interface IWeaponPlayerManager
    {
        void SynchronizeWeapons();
        void ClearWeaponPlayers();
    }
}
