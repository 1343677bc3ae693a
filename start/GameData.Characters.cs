using System.Collections.Generic;
using NORDEVEX;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace GameStart
{
    /// <summary>
    /// The characters the start area offers and what their selection shows: two archetypes (the
    /// first with two classes), each class with its stats and a choice of two starting weapons;
    /// two difficulties; two character upgrades with their prices by level.
    /// </summary>
    public partial class GameData
    {
        /// <summary>The starting weapons: a dagger and a spear, each one cell.</summary>
        public const ItemID Dagger = (ItemID)111;
        public const ItemID Spear = (ItemID)112;

        /// <summary>The second difficulty, open once a character has reached it.</summary>
        public const DifficultyID Hard = (DifficultyID)1;

        public DifficultyManifest difficultyManifest;
        public DifficultyModifierData hardDifficulty;

        /// <summary>
        /// Gives the existing character its class and stats, adds the first archetype's second
        /// class (opened by the first quest) and the second archetype with its one class, the
        /// starting weapons, the second difficulty and the upgrades.
        /// </summary>
        private void RegisterCharacters()
        {
            StarterWeapon(Dagger, "Dagger", 4f, 1f, 2f);
            StarterWeapon(Spear, "Spear", 6f, 1.5f, 3f);

            var first = characterManifest.archetypes[0];
            first.archetypeID = (CharacterArchetypeID)1;
            Aspect(character, CharacterID.Base, 10f, 0f, Dagger, Spear);
            first.aspects.Add(Aspect(Named(New<CharacterData>(), "Hero Yurij"), CharacterID.Yurij, 12f, 1f, Spear, Dagger));
            var second = New<CharacterArchetypeData>();
            second.archetypeID = (CharacterArchetypeID)2;
            second.aspects.Add(Aspect(Named(New<CharacterData>(), "Hero Three"), (CharacterID)3, 15f, 2f, Dagger, Spear));
            characterManifest.archetypes.Add(second);
            characterManifest.preunlockedCharacters.AddRange(characterManifest.list);
            // The first archetype's second class is the Hoarder quest's reward, closed until it is met.
            characterManifest.preunlockedCharacters.Remove(first.aspects[1]);
            // The hero keeps its size, its body the one that walks into the slots' triggers (size
            // bonuses may make it up to twice as big).
            statScaling.heroScaleBiggerLimit = 2f;

            difficultyManifest = Resources.Load<DifficultyManifest>("Manifests/DifficultyManifest");
            hardDifficulty = Named(New<DifficultyModifierData>(), "Hard");
            hardDifficulty.difficultyID = Hard;
            hardDifficulty.color = Color.red;
            hardDifficulty.enemyHealthModifier = 0.5f;
            difficultyManifest.levels[0].difficulties.Add(hardDifficulty);

            passiveManifest.list.Add(Upgrade(PassiveID.AttachSellIncrease, (100, 5f), (200, 10f)));
            passiveManifest.list.Add(Upgrade(PassiveID.MoreInventorySpace, (50, 1f)));
        }

        /// <summary>
        /// A class of a character: its id, the hero prefab, its board of 3 by 3 cells, its health
        /// and armor, and its starting weapons (the first is the one it starts with).
        /// </summary>
        private CharacterData Aspect(CharacterData aspect, CharacterID id, float health, float armor, params ItemID[] weapons)
        {
            aspect.characterID = id;
            aspect.characterName = aspect.name;
            aspect.characterPrefab = new AssetReference("Hero");
            aspect.startingInventoryMask ??= New<ScriptableMask>();
            aspect.startingInventoryMask.mask = new bool[3, 3] { { true, true, true }, { true, true, true }, { true, true, true } };
            aspect.stat.maxHealthBase = health;
            aspect.stat.armor = armor;
            aspect.startingWeaponsSelection.AddRange(weapons);
            if (!characterManifest.list.Contains(aspect))
            {
                characterManifest.list.Add(aspect);
            }
            return aspect;
        }

        /// <summary>
        /// A one-cell melee weapon that thrusts, with its damage, attack time in seconds and range; its icon,
        /// board model (shaped as the shop's items'), mounted model and player prefab (an Addressable keyed by its name).
        /// </summary>
        private void StarterWeapon(ItemID id, string name, float damage, float attackTime, float range)
        {
            var weapon = Named(New<InventoryWeaponData>(), name).Set("itemID", id);
            weapon.itemName = name;
            weapon.sprite = Sprite.Create(null, new Rect(0f, 0f, 64f, 64f), Vector2.zero);
            weapon.damage.Add(new TieredDamage { tier = ItemRarity.Common, baseDamage = damage });
            weapon.attackSpeed.Add(new TieredValue { tier = ItemRarity.Common, value = attackTime });
            weapon.range.Add(new TieredValue { tier = ItemRarity.Common, value = range * 10f });
            weapon.critModifier.Add(new TieredValue { tier = ItemRarity.Common, value = 1.5f });
            weapon.gridPrefab = BoardModel(name);
            var mounted = GameScenes.Prefab<MountedItem>("Mounted " + name);
            mounted.Set("itemTransform", Mesh("Model", mounted).transform);
            weapon.mountedPrefab = mounted.gameObject;
            var player = GameScenes.Prefab<StandardMeleeWeapon>(name + " Player");
            player.Set("protoPrefab", Mesh(name + " Blade", null, true)).Set("castingEntityPrefab", Prefab(name + " Cast"))
                .Set("attackPattern", AttackPattern.Thrust).Set("timingProfile", new StandardMeleeWeapon.ThrustTiming
                {
                    tween = new TimingProfile { appearSpeed = 0.05f, anticipateSpeed = 0.05f, attackSpeed = 0.1f, disappearSpeed = 0.05f }
                });
            EngineLoop.RegisterAsset(player.name, player.gameObject);
            weapon.playerPrefabRef = new AssetReference(player.name);
            itemManifest.items.Add(weapon);
        }

        /// <summary>An upgrade of the character with its price and value at each level.</summary>
        private static PassiveData Upgrade(PassiveID id, params (int price, float value)[] levels)
        {
            var upgrade = Named(New<PassiveData>(), id.ToString());
            upgrade.passiveID = id;
            upgrade.maxLevel = levels.Length;
            foreach (var (price, value) in levels)
            {
                upgrade.levels.Add(new PassiveData.PassiveLevel { price = price, value = value });
            }
            return upgrade;
        }
    }
}
