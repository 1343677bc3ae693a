using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
    /// <summary>
    /// A playable character: its prefab and look, base stats, perks, sounds, behaviours and
    /// starting kit.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Character/CharacterData")]
    public class CharacterData : UnlockableScriptableObject
    {
        /// <summary>
        /// A texture swap applied to the character's renderers when no modification asset is used.
        /// </summary>
        [Serializable]
        public class CharacterModification
        {
            public bool modMaterial;
            public string materialProperty;
            public Texture texture;
        }

        public CharacterID characterID;
        public string characterName;
        public AssetReference characterPrefab;

        [Header("Look")]
        public bool useModificationData;
        public AssetReference modificationData;
        public List<CharacterModification> modifications = new List<CharacterModification>();

        [Header("Stats")]
        public CharacterStat stat = new CharacterStat();
        public List<CharacterPerk> perks = new List<CharacterPerk>();
        public List<CharacterBehavior> behaviors = new List<CharacterBehavior>();
        public List<CharacterSoundBundle> audios = new List<CharacterSoundBundle>();
        public List<ItemTag> preferredTags = new List<ItemTag>();

        [Header("Inventory")]
        public ScriptableMask startingInventoryMask;
        public List<ItemID> startingWeapons = new List<ItemID>();
        public List<ItemID> startingItems = new List<ItemID>();
        public List<ItemID> extraStartingWeapons = new List<ItemID>();
        public List<ItemID> extraStartingItems = new List<ItemID>();
        public List<ItemID> startingWeaponsSelection = new List<ItemID>();
        public List<ItemID> startingItemsSelection = new List<ItemID>();

        /// <summary>
        /// Set on a runtime copy that plays as another character: the archetype and character it
        /// is shown as. None means not overridden.
        /// </summary>
        public CharacterArchetypeID overriddenArchetypeID = CharacterArchetypeID.None;
        public CharacterID overriddenCharacterID = CharacterID.None;

        /// <summary>
        /// The character keeps part of its overheal from floor to floor.
        /// </summary>
        public bool HasOverhealBehavior => HasPerk(CharacterPerk.PerkType.DECREASE_OVERHEAL_EVERY_FLOOR, out _);

        /// <summary>
        /// The recovery stat is removed for this character, so it does not regenerate.
        /// </summary>
        public bool ForbidRegenHealth => IsStatRemoved(PowerUpStatID.Recovery);

        /// <summary>
        /// The life steal stat is removed for this character, so its hits heal nothing.
        /// </summary>
        public bool ForbidLifeSteal => IsStatRemoved(PowerUpStatID.LifeSteal);

        /// <summary>
        /// The first perk of the type, if any.
        /// </summary>
        public bool HasPerk(CharacterPerk.PerkType perkType, out CharacterPerk perk)
        {
            perk = perks.Find(x => x != null && x.perkType == perkType);
            return perk != null;
        }

        /// <summary>
        /// Adds up the weapon power-up perks for the item stat that apply to the item (by the
        /// perk's weapon category, or to every weapon when it has none). False when none applies.
        /// </summary>
        public bool TryGetPerkPowerupBonus(ItemStatID itemStatID, InstancedItem instancedItem, InventoryWeaponData weaponData,
            out float bonus)
        {
            bonus = 0f;
            var found = false;
            foreach (var perk in perks)
            {
                if (perk == null || perk.perkType != CharacterPerk.PerkType.WeaponPowerUp || perk.weaponStatID != itemStatID)
                {
                    continue;
                }

                if (perk.weaponCategory != null)
                {
                    var hasTag = instancedItem != null
                        ? instancedItem.HasTag(perk.weaponCategory)
                        : weaponData != null && weaponData.HasTag(perk.weaponCategory);
                    if (hasTag == perk.notContainWeaponCategory)
                    {
                        continue;
                    }
                }

                bonus += perk.value;
                found = true;
            }

            return found;
        }

        /// <summary>
        /// False for a weapon this character may not use: one of the banned category, or, when a
        /// ban lists the allowed categories, one in none of them.
        /// </summary>
        public bool CanUseItem(InventoryItemData item)
        {
            if (!(item is InventoryWeaponData))
            {
                return true;
            }

            foreach (var perk in perks)
            {
                if (perk == null || perk.perkType != CharacterPerk.PerkType.BanWeapon)
                {
                    continue;
                }

                if (perk.exceptCategories)
                {
                    if (!perk.categories.Exists(category => category != null && item.HasTag(category)))
                    {
                        return false;
                    }
                }
                else if (perk.forbidWeaponCategory != null && item.HasTag(perk.forbidWeaponCategory))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsStatRemoved(PowerUpStatID powerUpStatID)
        {
            return perks.Exists(x => x != null && x.perkType == CharacterPerk.PerkType.REMOVE_STAT_BEHAVIOR &&
                                     x.powerupStatID == powerUpStatID);
        }
    }
}
