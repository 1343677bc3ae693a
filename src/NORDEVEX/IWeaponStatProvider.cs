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
        /// <summary>The share the weapon's hit radius grows by (0.2 is a fifth wider).</summary>
        float GetWeaponAreaOfEffect(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        /// <summary>Speed the weapon's hit pushes an enemy back at.</summary>
        float GetWeaponKnockback(InventoryWeaponData weaponData, ItemRarity rarity);
        /// <summary>Change of the damage for each enemy a hit passed through, as a share (-0.5 halves it).</summary>
        float GetWeaponPierceDamageReduce(InstancedItem instancedItem);
        /// <summary>Seconds a weapon that found no enemy waits before it looks again.</summary>
        float GetWeaponTargetFindingDelay(InventoryWeaponData weaponData, ItemRarity rarity);
        float GetShieldBlockValue(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
    }
}
