namespace NORDEVEX
{
    /// <summary>
    /// The live stats of the player's weapons (tier values with the character's stats and the
    /// item's power-ups applied), and the character stat they are computed from.
    /// Implemented by CharacterManager.
    /// </summary>
    public interface IWeaponStatProvider
    {
        CharacterStat CharacterStat { get; }

        float GetWeaponDamage(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        /// <summary>The damage with the hero's general damage stat applied.</summary>
        float GetAppliedDamage(float damage);
        float GetWeaponSecondDamage(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        float GetWeaponAttackSpeed(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        float GetWeaponCritChance(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        float GetWeaponCritModifier(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        float GetWeaponRange(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        float GetWeaponLifeStealChance(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        float GetWeaponProjectiles(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        float GetShieldBlockValue(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
    }
}
