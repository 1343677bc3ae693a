using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace GameStart
{
    /// <summary>
    /// The run's data in its plainest form: the floor count, the four floors (a room of floor tiles
    /// with the elevator, spike traps, a chest and a crate, waves of two enemies, a short time),
    /// the two enemies, the shop's items (a sword, an axe, a bow, a ring and an amulet, in two tiers) with the
    /// rarity table it rolls from, what armor takes off a hit, how big the hero may grow, and the
    /// experience table.
    /// </summary>
    public partial class GameData
    {
        /// <summary>The shop's items' ids.</summary>
        public const ItemID Sword = (ItemID)101;
        public const ItemID Bow = (ItemID)102;
        public const ItemID Ring = (ItemID)103;
        public const ItemID Amulet = (ItemID)104;
        public const ItemID Axe = (ItemID)105;

        /// <summary>Seconds a floor lasts.</summary>
        public const float FloorDuration = 20f;

        /// <summary>The props scattered over a floor: a crate.</summary>
        public SpawnPropData floorProps;

        /// <summary>What props break into: nothing, they are gone.</summary>
        public BreakPropManifest breakPieces;

        private void RegisterRun()
        {
            // Four floors: a run that ends on floors 1 to 3 is not sent to the run-record server.
            gameConfig.standardFloorCount = 4;
            RegisterEnemies();
            RegisterFloors();
            RegisterFloorProps();
            RegisterItems();
            // The labels of an item's context menu, the inventory's own and the shop items' names, in English.
            var labels = new I2.Loc.LanguageSourceData { languages = { "English" } };
            foreach (var (button, label) in new[] { ("Use", "Use"), ("Upgrade", "Upgrade"), ("Sell", "Sell"), ("MoveToTemporary", "Move aside"), ("Cancel", "Cancel") })
            {
                labels.terms.Add(new I2.Loc.TermData { Term = I2TermsUtility.GetTermButtonContextMenu(button), Languages = new[] { label } });
            }
            // The inventory's reroll buttons and its level-up line ({0}: the cells left to open).
            labels.terms.Add(new I2.Loc.TermData { Term = "UI_Inventory_Button_Reroll", Languages = new[] { "Reroll" } });
            labels.terms.Add(new I2.Loc.TermData { Term = "UI_Inventory_LevelUp_Description", Languages = new[] { "Open {0} cell" } });
            // The shop's items' names.
            foreach (var item in itemManifest.items.Where(item => (int)item.ItemID >= (int)Sword && (int)item.ItemID <= (int)Axe))
            {
                labels.terms.Add(new I2.Loc.TermData { Term = item.GetTermItemName(), Languages = new[] { item.itemName } });
            }
            I2.Loc.LocalizationManager.AddSource(labels);
            // Each point of armor takes a tenth off a hit, up to a quarter; the hero grows at most twice
            // as big.
            statScaling.armorValueMapping = new VectorStream { stream = new[] { 0f, 0.1f, 0.2f, 0.25f } };
            statScaling.heroScaleBiggerLimit = 2f;
            experienceTable = New<ExperienceTable>();
            experienceTable.expToLevelUpTable = new List<ExperienceTable.LevelUpInfo>
            {
                new ExperienceTable.LevelUpInfo { requiredExp = 6, inventoryPoints = 1 },
                new ExperienceTable.LevelUpInfo { requiredExp = 25, inventoryPoints = 1 },
                new ExperienceTable.LevelUpInfo { requiredExp = 50, inventoryPoints = 2 }
            };
        }

        /// <summary>
        /// Two enemies, each prefab an Addressable keyed by its id's name: a quick one (4 health, 3
        /// experience, 8 gold) and a slower, tougher one (8 health, 5 experience, 10 gold); each
        /// hits the hero for 1 within a unit of it.
        /// </summary>
        private void RegisterEnemies()
        {
            enemyManifest = Asset<EnemyManifest>("Manifests/EnemyDataManifest");
            enemyManifest.list.Add(Enemy(EnemyID.Succubus_Melee, "Succubus Melee", 4f, 1f, 2f, 3, 8));
            enemyManifest.list.Add(Enemy(EnemyID.Succubus_Range, "Succubus Range", 8f, 1f, 1.5f, 5, 10));
        }

        private static EnemyData Enemy(EnemyID id, string name, float health, float damage, float speed, int experience, int gold)
        {
            var enemy = Named(New<EnemyData>(), name);
            enemy.enemyID = id;
            enemy.enemyName = name;
            enemy.maxHealth = health;
            enemy.damage = damage;
            enemy.speed = speed;
            enemy.hitDistance = 1f;
            enemy.exp = new EnemyData.ExpRange { minExp = experience, maxExp = experience };
            enemy.gold = new EnemyData.GoldDrop { chance = 1f, range = new EnemyData.IntRange { min = gold, max = gold } };
            EngineLoop.RegisterAsset(id.ToString(), Prefab(name));
            return enemy;
        }

        /// <summary>
        /// The four floors: a 16 by 16 room of floor tiles around the elevator, spike traps in its
        /// corners; two of the quick enemy over the first 4 seconds (one more each floor),
        /// then from the sixth second one more and a tough one over 6 seconds, at the room's edge;
        /// at the fifteenth second three tough ones away from the hero, who are still coming when
        /// the floor's FloorDuration seconds are up.
        /// </summary>
        private void RegisterFloors()
        {
            var pieces = New<MapPiecesData>();
            pieces.mapName = "Floor";
            pieces.setChanceData.Add(new DataSetChance { setID = 0, chance = 1 });
            pieces.mapPiecesData.Add(Piece(PieceID.Floor, new PiecePrefabData { prefab = Prefab("Floor Tile"), chance = 1 }, TrapTile()));
            pieces.mapPiecesData.Add(Piece(PieceID.Elevator, new PiecePrefabData { prefab = ElevatorPrefab(), chance = 1 }));
            var map = New<MapData>();
            map.mainMapData = pieces;
            var levels = new List<LevelData>();
            for (int floor = 0; floor < gameConfig.standardFloorCount; floor++)
            {
                var level = Named(New<LevelData>(), "Level " + floor);
                level.level = floor;
                level.levelDuration = FloorDuration;
                // One chest falls between the second and the fourth second.
                level.chestData = new ChestConfig
                {
                    numbersChest = new Vector2Int(1, 2), timeStartSpawnChest = 2f, durationSpawnChest = 2f,
                    animationCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f))
                };
                level.mapData = new MapConfig
                {
                    mapData = map, roomSize = new Vector2Int(16, 16), offsetPosition = new Vector3(-8f, 0f, -8f),
                    tileSize = 4, numbersHeight = 1, numbersDeep = 1, jitterClampHeroPos = Vector2.one
                };
                level.waves.Add(Wave(0f, SpawnLocationMode.MapEdge, (EnemyID.Succubus_Melee, 2 + floor, 4f)));
                level.waves.Add(Wave(6f, SpawnLocationMode.MapEdge, (EnemyID.Succubus_Melee, 1, 6f), (EnemyID.Succubus_Range, 1, 6f)));
                level.waves.Add(Wave(15f, SpawnLocationMode.MapScatter, (EnemyID.Succubus_Range, 3, 1f)));
                levels.Add(level);
            }
            levelManifest = New<LevelDataManifest>().Set("levelDatas", levels);
            levelManifest.maxNumberChestInScene = 1;
        }

        /// <summary>
        /// A spike trap's floor tile, one in each corner of the room: its entity is a trap of the
        /// trap manifest's spikes, in the tile's middle.
        /// </summary>
        private static PiecePrefabData TrapTile()
        {
            var tile = GameScenes.Prefab<TrapAuthoring>("Spike Trap Tile").Set("trapID", TrapID.Spikes);
            return new PiecePrefabData
            {
                prefab = tile.gameObject, chance = 1, size = Vector3Int.one, instanEntityAndObj = true,
                offsetPosition = new Vector3(2f, 0f, 2f), placePositions = new List<PlacePosition> { PlacePosition.Corner }
            };
        }

        /// <summary>
        /// What stands on a floor beside its enemies: a crate (5 health) by the room's first corner,
        /// what a broken prop leaves (its drop, as the start's drop rule rolls it, under a loot ray),
        /// the chest's health (4 at the first floor, 6 at the second) and the spikes' strikes (2 to
        /// the enemies in their tile, 1 to the hero within a unit and a half; half a second on, a
        /// second and a half off).
        /// </summary>
        private void RegisterFloorProps()
        {
            var crate = GameScenes.Prefab<BreakablePropAuthoring>("Crate").Set("breakPropID", EntityPropID.BreakableBarrel).Set("hp", 5f);
            var crates = new PropData
            {
                name = "Crates", spawnPattern = SpawnPattern.Perlin, limitNumber = new Vector2Int(1, 2),
                noiseSetting = new NoiseSetting { tableSize = 16, scale = 1f, threshold = 0f },
                propPrefabsData = new List<PropData.PropPrefabData> { new PropData.PropPrefabData { propPrefab = crate.gameObject, chance = 1, radius = 1f, instantiateEntity = true } }
            };
            floorProps = New<SpawnPropData>();
            floorProps.spawnData.Add(crates);
            breakPieces = New<BreakPropManifest>();
            entityPropManifest.breakableEntityTypes.Add(new BreakablePropID { type = BreakableEntityType.ItemPickUp, propID = EntityPropID.Gold01 });
            gameConfig.chestHealthConfig = new Vector2(2f, 2f);
            var spikes = trapManifest.trapList[0];
            spikes.playerAttackPrefab = Prefab("Spikes Hitting The Hero");
            spikes.damageToEnemy = new Vector2(0f, 2f);
            spikes.damageToHero = new Vector2(0f, 1f);
            spikes.areaOfEnemyDamage = new Vector3(4f, 1f, 4f);
            spikes.radiusOfHeroDamage = 1.5f;
            spikes.actionTime = 0.5f;
            spikes.cooldown = 1.5f;
        }

        private static PieceData Piece(PieceID id, params PiecePrefabData[] prefabs)
        {
            var set = new PiecePrefabDataSet { piecesPrefabData = new List<PiecePrefabData>() };
            foreach (var prefab in prefabs)
            {
                set.piecesPrefabData.Add(GameScenes.Deserialized(prefab));
            }
            return GameScenes.Deserialized(new PieceData { pieceID = id, prefabsDataSet = new List<PiecePrefabDataSet> { set } });
        }

        /// <summary>
        /// A wave from its start time: each enemy's count, spawned evenly over the seconds given,
        /// at the room's edge or (scattered) away from the hero.
        /// </summary>
        private static WaveConfig Wave(float start, SpawnLocationMode place, params (EnemyID enemy, int count, float seconds)[] enemies)
        {
            var wave = new WaveConfig { timeStart = start };
            foreach (var (enemy, count, seconds) in enemies)
            {
                wave.enemyConfigs.Add(GameScenes.Deserialized(new EnemyConfig
                {
                    enemyID = enemy, maxNumbers = count, spawnDuration = seconds,
                    enemySpawnMode = SpawnMode.EvenlySpread, locationSpawnMode = place
                }));
            }
            return wave;
        }

        /// <summary>
        /// The elevator the floor's map generator waits for: its cellar door rises from a unit
        /// below the floor in a second, carrying the hero at its pivot.
        /// </summary>
        private static GameObject ElevatorPrefab()
        {
            var elevator = GameScenes.Prefab<ElevatorController>("Elevator");
            elevator.Set("cellarDoorObj", Mesh("Cellar Door", elevator))
                .Set("cellarStartPosition", new Vector3(0f, -1f, 0f))
                .Set("duration", 1f)
                .Set("pivot", GameScenes.Add<Transform>("Pivot", elevator).gameObject)
                .Set("_material", Material())
                .Set("_emissionAnimation", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            return elevator.gameObject;
        }

        /// <summary>
        /// The shop's items: a sword, an axe and a bow (one weapon tag), a ring and an amulet
        /// (power-ups), each one or two cells, the sword (6 gold), axe (7) and ring (6) of the first
        /// tier, the bow (20) and amulet (40) of the second; the rarity table gives the second tier
        /// one roll in four; rerolls cost 1 gold and 1 more each time; a shop rolls two weapons
        /// (so that with one locked another is left to roll) and the power-ups (three if there were).
        /// </summary>
        private void RegisterItems()
        {
            var blade = New<ItemTag>();
            blade._id = "Weapon";
            Thrusting(Weapon<StandardMeleeWeapon>(Sword, "Sword", ItemRarity.Common, 1, 2, 6, blade, 8f, 0.8f, 2.5f));
            Thrusting(Weapon<StandardMeleeWeapon>(Axe, "Axe", ItemRarity.Common, 1, 2, 7, blade, 10f, 1.2f, 2f));
            var bow = Weapon<StandardRangedWeapon>(Bow, "Bow", ItemRarity.Rare, 2, 1, 10, blade, 5f, 1.5f, 6f);
            bow.Set("projectilePrefab", Prefab("Arrow"));
            itemManifest.items.Add(PowerUp(Ring, "Ring", ItemRarity.Common, 1, 1, 6, PowerUpStatID.Armor, 2f));
            itemManifest.items.Add(PowerUp(Amulet, "Amulet", ItemRarity.Rare, 1, 2, 20, PowerUpStatID.MaxShieldValue, 5f));
            var table = itemManifest.itemRarityTable;
            table.levelTierChances = new List<ItemRarityTable.LevelTierChance>
            {
                new ItemRarityTable.LevelTierChance { level = 0, tierWeights = new List<float> { 75f, 25f, 0f, 0f } }
            };
            table.baseRollCost = 1;
            table.rollCostPerLevel = 1;
            table.rollCostPerReroll = 1;
            table.itemCountRanges = new List<ItemRarityTable.ItemCountRange> { new ItemRarityTable.ItemCountRange { itemMin = 3, itemMax = 3 } };
            gameConfig.enableItemCombining = true;
            // The offers' hover effect and the board's cells take their tier's colour.
            foreach (var tier in new[] { ItemRarity.Common, ItemRarity.Rare, ItemRarity.Epic })
            {
                tierColors.vfxItem3DSchemes.colors.Add(new TierScheme.TierColor { tier = tier });
                if (tier != ItemRarity.Common)
                {
                    tierColors.cellSchemes.colors.Add(new TierScheme.TierColor { tier = tier });
                }
            }
        }

        /// <summary>
        /// A weapon of width x height cells and its price, with its damage per tier, its attack
        /// time in seconds and its range; its player prefab (an Addressable keyed by its name),
        /// mounted model and board model.
        /// </summary>
        private T Weapon<T>(ItemID id, string name, ItemRarity tier, int width, int height, int price, ItemTag tag, float damage, float attackTime, float range) where T : ItemPlayerBase
        {
            var weapon = Item<InventoryWeaponData>(id, name, tier, width, height, price);
            // Two of a kind combine into the next tier, through the item's upgrade entry.
            weapon.isUpgradeable = true;
            weapon.tags.Add(tag);
            // Half as much damage again a tier up; the range stat counts tenths of a unit.
            foreach (var rarity in new[] { ItemRarity.Common, ItemRarity.Rare, ItemRarity.Epic })
            {
                weapon.damage.Add(new TieredDamage { tier = rarity, baseDamage = damage * (1f + (int)rarity * 0.5f) });
                weapon.attackSpeed.Add(new TieredValue { tier = rarity, value = attackTime });
                weapon.range.Add(new TieredValue { tier = rarity, value = range * 10f });
                weapon.critModifier.Add(new TieredValue { tier = rarity, value = 1.5f });
            }
            var player = GameScenes.Prefab<T>(name + " Player");
            player.Set("protoPrefab", Mesh(name + " Model", null, true)).Set("castingEntityPrefab", Prefab(name + " Cast"));
            EngineLoop.RegisterAsset(player.name, player.gameObject);
            weapon.playerPrefabRef = new AssetReference(player.name);
            var mounted = GameScenes.Prefab<MountedItem>("Mounted " + name);
            mounted.Set("itemTransform", Mesh("Model", mounted).transform);
            weapon.mountedPrefab = mounted.gameObject;
            itemManifest.items.Add(weapon);
            return player;
        }

        /// <summary>A melee weapon that thrusts at its target, quickly.</summary>
        private static void Thrusting(StandardMeleeWeapon player)
        {
            player.Set("attackPattern", AttackPattern.Thrust).Set("timingProfile", new StandardMeleeWeapon.ThrustTiming
            {
                tween = new TimingProfile { appearSpeed = 0.05f, anticipateSpeed = 0.05f, attackSpeed = 0.1f, disappearSpeed = 0.05f }
            });
        }

        /// <summary>A power-up item raising a stat by value.</summary>
        private static InventoryItemData PowerUp(ItemID id, string name, ItemRarity tier, int width, int height, int price, PowerUpStatID stat, float value)
        {
            var item = Item<InventoryItemData>(id, name, tier, width, height, price);
            item.powerups.Add(new Powerup { powerupStatID = stat, value = value });
            return item;
        }

        /// <summary>
        /// An item of width x height cells at its price, sold at its tier, with its board model (a
        /// mesh under its model, the origin the board turns and combines).
        /// </summary>
        private static T Item<T>(ItemID id, string name, ItemRarity tier, int width, int height, int price) where T : InventoryItemData
        {
            var item = Named(New<T>(), name);
            item.Set("itemID", id).Set("price", price);
            item.tierSetting.fixedTierItem = true;
            item.tierSetting.fixedTier = tier;
            item.itemName = name;
            item.width = width;
            item.height = height;
            item.gridPrefab = BoardModel(name);
            return item;
        }

        /// <summary>An item's board model: a mesh under its model, the origin the board turns and combines.</summary>
        private static GameObject BoardModel(string name)
        {
            var model = GameScenes.Prefab<GridItemController>(name);
            var origin = GameScenes.Add<Transform>("Model", model);
            Mesh("Mesh", origin);
            return model.Set("originTransform", origin).gameObject;
        }
    }
}
