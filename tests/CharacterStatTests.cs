/*
 * Builds a cut-down game scene in the engine loop and checks how a run's stats come from the
 * selected hero data, its perks, the items on its inventory board, tag set bonuses and dynamic
 * resolvers. LoadScene wires the managers and the CharacterManager by assigning named fields
 * through Set. It switches off the run's frame-driven managers and steps the loop. Then it selects
 * the hero, reloads the character and moves the master state machine to InGame. The builders Hero,
 * Perk, Item, Up and Place make the ScriptableObject data each test passes through LoadScene and
 * Place. Every test reads results back through the ICharacterStatProvider in the shared container,
 * so reads only make sense after LoadScene has returned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using MoreMountains.Feedbacks;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using Xunit;

namespace Game.Tests
{
    public class CharacterStatTests : EngineTest
    {
        /// <summary>
        /// The game scene as far as the hero's stats and hits need it: the managers a
        /// GameLifetimeScope finds and registers, the game manager with the hero's data and
        /// prefab (with its dash trail), the character manager on its inventory grid (a 3 x 2 open
        /// board) with the dash as its Skill action. The run's own frame loops (the game manager's
        /// start, the spawner, the level) are left off; with floors given, TAGameManager.StartRun
        /// loads them, and the given enemies are converted for the spawner.
        /// </summary>
        internal static CharacterManager LoadScene(CharacterData hero, CharacterStatScalingConfig scaling = null, GameConfig gameConfig = null,
            LevelDataManifest levels = null, EnemyManifest enemies = null)
        {
            // With no scaling config given, a fresh one with its default values is used.
            scaling ??= ScriptableObject.CreateInstance<CharacterStatScalingConfig>();
            var experience = ScriptableObject.CreateInstance<ExperienceTable>();
            // A single level entry: 100 experience to level up, worth one inventory point.
            experience.expToLevelUpTable = new List<ExperienceTable.LevelUpInfo> { new ExperienceTable.LevelUpInfo { requiredExp = 100, inventoryPoints = 1 } };
            // RegisterConfig sets numberTemporaryPosition to 0 even on a config passed in, so a
            // caller's spare-slot count is overwritten.
            gameConfig = RegisterConfig(gameConfig);
            enemies ??= ScriptableObject.CreateInstance<EnemyManifest>();

            var heroPrefab = EngineLoop.Prefab("Hero");
            heroPrefab.AddComponent<Hero>();
            heroPrefab.AddComponent<HeroMovement>();
            // The base types are given, so the prefab gets a plain MountingManager and
            // AnchoringManager, whose container transform is the hero's own root.
            var anchors = Anchors<MountingManager, AnchoringManager>(heroPrefab);
            Set(anchors, "containerTransform", heroPrefab.transform);
            new GameObject("point_0").transform.SetParent(heroPrefab.transform); // a weapon's anchor point
            var ring = EngineLoop.Prefab("RingController");
            Curves(ring.AddComponent<RingAnchorController>());
            // The ring controller prefab is registered under the path key
            // "Prefabs/RingController", with its curves and settings filled in by Curves.
            EngineLoop.RegisterAsset("Prefabs/RingController", ring);
            heroPrefab.AddComponent<Character>();
            heroPrefab.AddComponent<HeroFlash>();
            var dashTrail = new GameObject("DashTrail").AddComponent<TrailsFX.TrailEffect>();
            dashTrail.transform.SetParent(heroPrefab.transform);
            // The DashProvider's one trail effect is the DashTrail child made just above.
            Set(heroPrefab.AddComponent<DashProvider>(), "trailsEffects", new List<TrailsFX.TrailEffect> { dashTrail });
            EngineLoop.RegisterAsset("Hero", heroPrefab);
            // The same "Hero" key ties the registered prefab to the AssetReference that the hero
            // data carries.
            hero.characterPrefab = new AssetReference("Hero");

            CharacterManager character = null;
            EngineLoop.Load(() =>
            {
                var managers = new GameObject("Managers");
                managers.AddComponent<CollectorManager>();
                managers.AddComponent<CursorSetter>();
                var transitions = managers.AddComponent<ScreenEffectManager>();
                // Each Volume call makes its own volume, whose profile holds a Transition and an
                // Overlay component.
                Set(transitions, "_targetVolume", Volume());
                Set(transitions, "_secondTargetVolume", Volume());
                var master = managers.AddComponent<AutoGameMaster>();
                var thematic = managers.AddComponent<ThematicController>();
                var theme = ScriptableObject.CreateInstance<ThematicProfile>();
                // The chained assignment gives all four chance fields one shared empty list, so an
                // entry added through any of them shows in all four.
                theme.colorThemeChances = theme.floorChances = theme.wallChances = theme.railingChances = new List<ThematicChance>();
                // A single default colour entry.
                theme.colorData = new List<ThematicColorData> { new ThematicColorData() };
                Set(thematic, "thematicProfile", theme);
                Set(thematic, "mapMaterial", new Material((Shader)null));
                var scope = new GameObject("GameLifetimeScope").AddComponent<GameLifetimeScope>();
                Set(scope, "autoRegisterComponents", new List<Transform> { managers.transform });

                var dataManager = new GameObject("DataManager").AddComponent<DataManager>();
                // The same enemy manifest goes to the DataManager here and to the game manager
                // below.
                Set(dataManager, "enemyManifest", enemies);
                var stateMachine = new GameObject("GameStateMachine").AddComponent<GameStateMachine>();
                var menu = new GameObject("MainMenu").AddComponent<MainMenuManager>();
                Set(menu, "globalVolume", Volume());
                Set(menu, "mainMenuVolume", Volume());
                var gameManager = new GameObject("TAGameManager").AddComponent<TAGameManager>();
                Set(gameManager, "i2Loader", EngineLoop.Prefab("I2Loader"));
                Set(gameManager, "selectedDifficulty", ScriptableObject.CreateInstance<DifficultyModifierData>());
                Set(gameManager, "defaultHeroData", hero);
                Set(gameManager, "_gameConfig", gameConfig);
                Set(gameManager, "enemyManifest", enemies);
                // levels may be null; only a given manifest gives StartRun floors to load.
                Set(gameManager, "levelDataManifest", levels);
                Set(gameManager, "gameStateMachine", stateMachine);
                Set(gameManager, "mainMenuManager", menu);
                Set(gameManager, "autoInitializationList", new List<Transform>());
                Set(gameManager, "_damageNumberScale", ScriptableObject.CreateInstance<FloatVariable>());
                var level = new GameObject("LevelManager").AddComponent<LevelManager>();
                Set(gameManager, "levelManager", level);
                var map = new GameObject("MapGenerator").AddComponent<MapGenerator>();
                Set(new GameObject("SpawnPropManager").AddComponent<SpawnPropManager>(), "_data", ScriptableObject.CreateInstance<SpawnPropData>());
                Set(new GameObject("Lights").AddComponent<LightEffectManager>(), "_lightEffectConfigurations",
                    new List<LightEffectManager.LightEffectConfiguration> { new LightEffectManager.LightEffectConfiguration() });
                new GameObject("EntityPropProvider").AddComponent<EntityPropProvider>();
                var spawner = new GameObject("AutoSpawnManager").AddComponent<AutoSpawnManager>();
                Set(spawner, "indiPrefabs", EngineLoop.Prefab("Indicator"));
                Set(spawner, "vfxEliteEnemyPrefab", EngineLoop.Prefab("EliteVfx"));
                Set(gameManager, "_trackingCamera", new GameObject("Camera").AddComponent<CinemachineVirtualCamera>());
                new GameObject("BonusPowerUps").AddComponent<BonusPowerUpRuntimeManager>();
                var sound = new GameObject("SoundManager", typeof(AudioSource)).AddComponent<SoundManager>();
                sound.soundCollection = ScriptableObject.CreateInstance<SoundCollection>();
                sound.soundCollection.sounds = new List<GameSoundElement>();
                new GameObject("PlayerDamageNumber").AddComponent<PlayerDamageNumber>();
                new GameObject("Input").AddComponent<UIGetInputRewired>();
                // The spare slots are built here so that they can be switched off with the other
                // managers below.
                var temporary = SpareSlots();
                // All six behaviours are switched off while still inside Load, before the first
                // Step runs the loop.
                foreach (var manager in new Behaviour[] { gameManager, level, map, spawner, master, temporary })
                {
                    manager.enabled = false;
                }

                var characterObject = new GameObject("CharacterManager");
                // The DPS tracker gets an empty item manifest of its own, separate from the
                // character manager's.
                Set(characterObject.AddComponent<DPSTracker>(), "itemManifest", ScriptableObject.CreateInstance<InventoryItemManifest>());
                characterObject.AddComponent<LifeStealTracker>();
                character = characterObject.AddComponent<CharacterManager>();
                // The game manager's characterManager is the same component that LoadScene
                // returns.
                Set(gameManager, "characterManager", character);
                Set(character, "characterDataManifest", ScriptableObject.CreateInstance<CharacterDataManifest>());
                Set(character, "inventoryItemManifest", ScriptableObject.CreateInstance<InventoryItemManifest>());
                Set(character, "tagManifest", ScriptableObject.CreateInstance<TagManifest>());
                Set(character, "statScalingConfig", scaling);
                Set(character, "experienceTable", experience);
                Set(character, "passiveDataManifest", ScriptableObject.CreateInstance<PassiveDataManifest>());
                // The Skill button's dash: 4 units in 0.2 seconds, once a second.
                var dash = new GameObject("DashAction").AddComponent<DashAction>();
                dash.transform.SetParent(characterObject.transform);
                Set(dash, "dashDistance", 4f);
                Set(dash, "dashDuration", 0.2f);
                Set(dash, "cooldown", 1f);
                // The dash is the only character action and is registered under DASH.
                Set(character, "characterActions", new List<CharacterActionDefinition> { new CharacterActionDefinition { actionID = CharacterActionID.DASH, action = dash } });
                Set(character, "_aimingMode", ScriptableObject.CreateInstance<IntVariable>());
                Set(character, "_cameraShake", ScriptableObject.CreateInstance<IntVariable>());
                Set(character, "feedbackHitEnemy", new GameObject("HitFeedback").AddComponent<MMFeedbacks>());
                Set(character, "feedbackHeavyHitEnemy", new GameObject("HeavyHitFeedback").AddComponent<MMFeedbacks>());
                // The character manager's grid comes from Grid, which also builds the inventory
                // screen, its movement and the highlighter.
                Set(character, "inventoryGrid", Grid());
            });
            // One loop pass runs over the freshly built scene before any character is chosen.
            Step();

            // The character is chosen, the hero is spawned, and the run's play begins.
            DataManager.Instance.SelectedCharacter = hero;
            TAGameManager.Instance.ReloadCharacter(true);
            // The master state machine comes from the shared container, not from the scene objects
            // built above.
            CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>().ChangeState(MasterGameState.InGame);
            // One more pass after the state change, so the caller only gets the character after
            // it.
            Step();
            return character;
        }

        /// <summary>The model's mounting points and its weapon anchors (one layer of them), their curves and settings set.</summary>
        internal static TAnchors Anchors<TMounting, TAnchors>(GameObject model) where TMounting : MountingManager where TAnchors : AnchoringManager
        {
            // PointContainer is added first and gets its curves; TMounting is added bare, and
            // TAnchors gets curves plus a profile.
            Curves(model.AddComponent<PointContainer>());
            model.AddComponent<TMounting>();
            var anchors = Curves(model.AddComponent<TAnchors>());
            var profile = ScriptableObject.CreateInstance<AnchorProfile>();
            // A single default anchor layer.
            profile.layers.Add(new AnchorProfile.AnchorLayer());
            Set(anchors, "anchorProfile", profile);
            return anchors;
        }

        /// <summary>The component's curves and settings groups as the inspector has them: never null.</summary>
        internal static T Curves<T>(T component) where T : Component
        {
            // typeof(T) is the static type argument, so the fields scanned are those of the
            // declared type. GetFields with these flags leaves out private fields declared on base
            // classes.
            foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                var type = field.FieldType;
                // Because && binds tighter than ||, this reads as AnimationCurve, or else a
                // serializable class with a public parameterless constructor. Fields that already
                // hold a value are left alone. For example, a null List field becomes an empty
                // list. A null string or array stays null, since neither type has such a
                // constructor.
                if (field.GetValue(component) == null && (type == typeof(AnimationCurve) || type.IsSerializable && type.IsClass && type.GetConstructor(Type.EmptyTypes) != null))
                {
                    field.SetValue(component, type == typeof(AnimationCurve) ? new AnimationCurve() : Activator.CreateInstance(type));
                }
            }
            return component;
        }

        /// <summary>The game config (no spare slots to buy) and an empty list of unlock conditions, registered.</summary>
        internal static GameConfig RegisterConfig(GameConfig gameConfig = null)
        {
            // A null argument gets a fresh config, registered under "GameConfig".
            gameConfig ??= ScriptableObject.CreateInstance<GameConfig>();
            gameConfig.numberTemporaryPosition = 0;
            EngineLoop.RegisterAsset("GameConfig", gameConfig);
            var conditions = ScriptableObject.CreateInstance<ConditionManifest>();
            // An empty condition list, registered under the manifest path key below.
            conditions.list = new List<UnlockableEntry>();
            EngineLoop.RegisterAsset("Manifests/ConditionManifest_MAIN", conditions);
            return gameConfig;
        }

        /// <summary>The inventory's spare slots beside the chest, with their one spare cell, and the shop's offer spots.</summary>
        internal static InventoryTemporaryPosition SpareSlots()
        {
            // The spare-slot component starts with no position data.
            var temporary = new GameObject("InventoryTemporary").AddComponent<InventoryTemporaryPosition>();
            Set(temporary, "_temporaryPositionData", new List<PositionShop3DData>());
            Set(temporary, "_dynamicChestController", Chest());
            var spareCells = new GameObject("SpareCells").transform;
            // The one spare cell is the only child of the spare-cell container.
            new GameObject("SpareCell").transform.SetParent(spareCells);
            Set(temporary, "backgroundContainerTransform", spareCells);
            // The shop offer spots live on their own object with a spot light and are not linked
            // to the spare slots returned here.
            var shopPositions = new GameObject("ShopItem3DPosition").AddComponent<ShopItem3DPosition>();
            Set(shopPositions, "lightObject", new GameObject("SpotLight", typeof(Light)));
            return temporary;
        }

        /// <summary>The chest around the board, whose front edge bounds the spare slots.</summary>
        private static DynamicChestController Chest()
        {
            var chest = new GameObject("Chest").AddComponent<DynamicChestController>();
            var board = new GameObject("Board", typeof(MeshRenderer));
            // The board mesh bounds are centred on the origin and span 2 x 0.1 x 2, so from -1 to
            // 1 in x and z.
            board.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(2f, 0.1f, 2f)) };
            // Each tuple pairs a chest field name with its part. Each part is parented without
            // keeping world position, gets a material with no shader, and is assigned to that
            // field.
            foreach (var (field, part) in new[] { ("boardLayerTransform", board), ("chestTransform", new GameObject("Body", typeof(MeshRenderer))), ("lidTransform", new GameObject("Lid", typeof(MeshRenderer))) })
            {
                part.transform.SetParent(chest.transform, false);
                part.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                Set(chest, field, part.transform);
            }
            return chest;
        }

        /// <summary>
        /// A volume whose new profile carries an SCPE Transition and Overlay, used for both
        /// screen-effect targets and both main-menu volumes.
        /// </summary>
        private static Volume Volume()
        {
            var volume = new GameObject("Volume").AddComponent<Volume>();
            volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.profile.components.Add(ScriptableObject.CreateInstance<SCPE.Transition>());
            volume.profile.components.Add(ScriptableObject.CreateInstance<SCPE.Overlay>());
            return volume;
        }

        /// <summary>
        /// The character's 3D inventory grid (1 unit cells), with its highlighter, on the inventory
        /// screen, whose management screen and movement are there but off.
        /// </summary>
        internal static SuperInventoryGrid Grid()
        {
            var cellPrefab = EngineLoop.Prefab("Cell");
            var cellBackground = new GameObject("Background", typeof(MeshRenderer));
            cellBackground.transform.SetParent(cellPrefab.transform);
            // Every cell view's background is a MeshRenderer child of the cell prefab.
            Set(cellPrefab.AddComponent<GridSlotView3D>(), "backgroundTransform", cellBackground.transform);
            var placedPrefab = EngineLoop.Prefab("PlacedItem");
            Set(placedPrefab.AddComponent<GridPlacedItem>(), "mode", GridPlacedItemMode.ThreeD);
            var highlightPrefab = EngineLoop.Prefab("Highlight");
            // The one highlight prefab serves as both the item highlight and the cell highlight
            // below.
            highlightPrefab.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);

            var screen = new GameObject("InventoryScreen");
            var gridObject = new GameObject("CharacterInventoryGrid");
            gridObject.transform.SetParent(screen.transform);
            var highlighter = new GameObject("Highlighter").AddComponent<InventoryHighlighter>();
            var grid = gridObject.AddComponent<SuperInventoryGrid>();
            // The grid grows from a mask, which is the hero's startingInventoryMask.
            Set(grid, "growMode", InventoryGrowMode.GrowFromMask);
            Set(grid, "inventoryType", InventoryGridType.PlayerInventory);
            Set(grid, "cellSize", 1f);
            Set(grid, "placedItemPrefab", placedPrefab.GetComponent<GridPlacedItem>());
            Set(grid, "backgroundContainerTransform", new GameObject("Cells").transform);
            Set(grid, "cell3dPrefab", cellPrefab);
            Set(grid, "itemContainerTransform", new GameObject("Items").transform);
            Set(grid, "uiContainerTransform", new GameObject("UI").transform);
            // Grid and highlighter point at each other; the highlighter object is not parented
            // under the screen.
            Set(grid, "inventoryHighlighter", highlighter);
            Set(highlighter, "targetInventory", grid);
            Set(highlighter, "highlightPrefab", highlightPrefab);
            Set(highlighter, "highlightCellPrefab", highlightPrefab);
            Set(highlighter, "renderMaterial", new Material((Shader)null));
            var inventoryScreen = screen.AddComponent<UIInventoryManagementScreen>();
            Set(inventoryScreen, "characterInventoryGrid", grid);
            // The management screen and the movement are present so that the grid can find them,
            // but both are switched off.
            inventoryScreen.enabled = false;
            var movement = screen.AddComponent<InventoryMovement>();
            movement.enabled = false;
            Set(movement, "uIInventoryManagementScreen", inventoryScreen);
            Set(movement, "inventoryGrid", grid);
            return grid;
        }

        /// <summary>A character with the given base stats and perks.</summary>
        internal static CharacterData Hero(Action<CharacterStat> stat, params CharacterPerk[] perks)
        {
            var hero = ScriptableObject.CreateInstance<CharacterData>();
            // Max health base defaults to 20 before the callback runs, so a callback can override
            // it, as the first test does with 30.
            hero.stat.maxHealthBase = 20f;
            hero.startingInventoryMask = ScriptableObject.CreateInstance<ScriptableMask>();
            // A 3 x 2 mask with every entry true: six open cells.
            hero.startingInventoryMask.mask = new bool[3, 2] { { true, true }, { true, true }, { true, true } };
            // stat may be null; the defaults then stand, as in the resolver test.
            stat?.Invoke(hero.stat);
            hero.perks.AddRange(perks);
            return hero;
        }

        internal static CharacterPerk Perk(CharacterPerk.PerkType type, PowerUpStatID statID, float value, DynamicPowerUpResolver resolver = null)
        {
            // resolver is only needed by dynamic perks; it stays null otherwise.
            return new CharacterPerk { perkType = type, powerupStatID = statID, value = value, resolver = resolver };
        }

        /// <summary>A one-cell item giving the power-ups.</summary>
        internal static T Item<T>(params Powerup[] powerups) where T : InventoryItemData
        {
            // Each call builds a new grid prefab with an Origin child as its origin transform, so
            // every item has its own prefab.
            var gridPrefab = EngineLoop.Prefab("ItemGrid");
            var origin = new GameObject("Origin");
            origin.transform.SetParent(gridPrefab.transform);
            Set(gridPrefab.AddComponent<GridItemController>(), "originTransform", origin.transform);
            var item = ScriptableObject.CreateInstance<T>();
            item.gridPrefab = gridPrefab;
            item.powerups.AddRange(powerups);
            return item;
        }

        internal static Powerup Up(PowerUpStatID statID, float value) => new Powerup { powerupStatID = statID, value = value };

        /// <summary>Puts the item on the hero's board at the open cell (1 + x, 1 + y), as a purchase does.</summary>
        internal static GridPlacedItem Place(CharacterManager character, InventoryItemData item, int x, int y)
        {
            // The board offset means Place(…, 0, 0) lands on cell (1, 1), and (2, 0) on cell (3,
            // 1).
            var grid = character.InventoryGrid.GetComponent<InventoryGrid>();
            var cell = new Vector2Int(1 + x, 1 + y);
            // A placement that fails stops the test here. Each call wraps the data in a new Common
            // InstancedItem, so one item data can be placed several times.
            Assert.True(grid.PlaceItem(new InstancedItem(item, ItemRarity.Common), cell, Dir.Down, true));
            // The placed item is read back from its cell so that a test can later remove it.
            return grid.Grid[cell].PlacedItem;
        }

        /// <summary>
        /// Resolved from the shared container on every read, so each read gets whatever provider
        /// the container holds at that moment.
        /// </summary>
        private static ICharacterStatProvider Stats => CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();

        [Fact]
        public void StatsComeFromTheSelectedCharacterAndItsPerks()
        {
            var hero = Hero(stat =>
            {
                stat.maxHealthBase = 30f;
                stat.maxHealth = 5f;
                stat.armor = 3f;
                stat.goldStart = 12;
            }, Perk(CharacterPerk.PerkType.GIVE_POWERUPS, PowerUpStatID.Armor, 2f));
            LoadScene(hero);

            Assert.Same(hero, Stats.CharacterData);
            // 30 max health base plus the 5 max health stat gives 35, and health starts full at
            // that value.
            Assert.Equal(35f, Stats.MaxHealth);
            Assert.Equal(35f, Stats.Health);
            Assert.Equal(12, Stats.Gold);
            // 3 base armor plus the perk's 2 gives 5.
            Assert.Equal(5f, Stats.CharacterStat.GetStatByID(PowerUpStatID.Armor));
            Assert.Equal(5f, Stats.Armor);
            Assert.Equal(3f, hero.stat.armor); // the run works on a copy of the character's stats

            // Choosing another character loads its stats in place of the first one's.
            var other = Hero(stat => stat.maxHealthBase = 50f);
            // Hero leaves characterPrefab unset, so the second character reuses the first one's
            // registered prefab.
            other.characterPrefab = hero.characterPrefab;
            DataManager.Instance.SelectedCharacter = other;
            TAGameManager.Instance.ReloadCharacter(true);

            Assert.Same(other, Stats.CharacterData);
            Assert.Equal(50f, Stats.MaxHealth);
            // The first character's armor perk does not carry over to the second one.
            Assert.Equal(0f, Stats.Armor);
        }

        [Fact]
        public void ItemsOnTheBoardAddTheirPowerUpsAndTakeThemBackWhenRemoved()
        {
            var character = LoadScene(Hero(stat => stat.armor = 1f));
            var ring = Item<InventoryItemData>(Up(PowerUpStatID.HealHP, 4f), Up(PowerUpStatID.Armor, 1f), Up(PowerUpStatID.Armor, 2f),
                Up(PowerUpStatID.MoveSpeed, 20f));
            var amulet = Item<InventoryItemData>(Up(PowerUpStatID.HealHP, 1f));

            // The ring goes to cell (1, 1) and the amulet to (2, 1).
            var placedRing = Place(character, ring, 0, 0);
            Place(character, amulet, 1, 0);

            // HealHP sums over both items: 4 + 1 = 5. Armor counts both ring entries: 1 base + 1 +
            // 2 = 4.
            Assert.Equal(5f, Stats.CharacterStat.GetStatByID(PowerUpStatID.HealHP));
            Assert.Equal(4f, Stats.Armor);
            // The asserted max health is the base 20 plus the 5 HealHP.
            Assert.Equal(25f, Stats.MaxHealth);
            Assert.Equal(20f, Stats.Health); // more max health heals nothing
            Assert.Equal(6f, character.MoveSpeed, 3); // +20% of the base speed 5

            // A heal of 100 stops at the max health of 25.
            character.RestoreHealthpoint(100f, false, false, HealthRestorationSource.ITEM_ACTIVE);
            Assert.Equal(25f, Stats.Health);

            // Removing the ring leaves only the amulet: HealHP 1, armor back to base 1, and max
            // health 20 + 1 = 21.
            character.InventoryGrid.GetComponent<InventoryGrid>().RemoveItem(placedRing);

            Assert.Equal(1f, Stats.CharacterStat.GetStatByID(PowerUpStatID.HealHP));
            Assert.Equal(1f, Stats.Armor);
            Assert.Equal(21f, Stats.MaxHealth);
            Assert.Equal(21f, Stats.Health); // health above the new max is cut to it
            Assert.Equal(5f, character.MoveSpeed, 3);
        }

        [Fact]
        public void TaggedItemsGiveTheSetBonusOfHowManyOfThemAreOwned()
        {
            var character = LoadScene(Hero(stat => stat.armor = 1f));
            var blade = ScriptableObject.CreateInstance<ItemTag>();
            // The two set bonuses are entries 0 and 1 of the tag's list.
            blade.setBonuses.Add(new PowerUpTuple { powerup = Up(PowerUpStatID.Armor, 2f) });
            blade.setBonuses.Add(new PowerUpTuple { powerup = Up(PowerUpStatID.Armor, 5f) });
            var knife = Item<InventoryItemData>();
            knife.tags.Add(blade);

            var first = Place(character, knife, 0, 0);
            // A single tagged item gives no bonus: armor stays at base 1.
            Assert.Equal(1f, Stats.Armor);
            Place(character, knife, 1, 0);
            // With two owned, the first entry applies: 1 + 2 = 3.
            Assert.Equal(3f, Stats.Armor);
            Place(character, knife, 2, 0);
            Assert.Equal(6f, Stats.Armor); // the bonus for three replaces the one for two
            character.InventoryGrid.GetComponent<InventoryGrid>().RemoveItem(first);
            // Removing one leaves two, which puts armor back to the two-item bonus of 3.
            Assert.Equal(3f, Stats.Armor);
        }

        [Fact]
        public void PerksAddFlatPowerUpsScaleItemGainsAndRemoveStats()
        {
            var character = LoadScene(Hero(stat =>
                {
                    stat.armor = 1f;
                    stat.lifeSteal = 5f;
                },
                Perk(CharacterPerk.PerkType.GIVE_POWERUPS, PowerUpStatID.Armor, 2f),
                Perk(CharacterPerk.PerkType.DECREASE_POWERUPS_AMOUNT, PowerUpStatID.Armor, -0.5f),
                Perk(CharacterPerk.PerkType.REMOVE_STAT_BEHAVIOR, PowerUpStatID.LifeSteal, 0f)));

            // One item on cell (1, 1) offering 4 armor and 3 life steal.
            Place(character, Item<InventoryItemData>(Up(PowerUpStatID.Armor, 4f), Up(PowerUpStatID.LifeSteal, 3f)), 0, 0);

            // 1 base + 2 from the perk, in full + 4 from the item, half as effective.
            Assert.Equal(5f, Stats.Armor);
            // Life steal from base 5 and the item's 3 ends at 0 under the REMOVE_STAT_BEHAVIOR
            // perk.
            Assert.Equal(0f, Stats.CharacterStat.GetStatByID(PowerUpStatID.LifeSteal));
        }

        [Fact]
        public void ConvertersOnItemsAndPerksFollowGoldAndDodges()
        {
            var goldToArmor = ScriptableObject.CreateInstance<AccumulatedGoldConverter>();
            goldToArmor.powerupStatID = PowerUpStatID.Armor;
            goldToArmor.value = 0.1f;
            var dodgesToHealth = ScriptableObject.CreateInstance<DodgePerFloorConverter>();
            dodgesToHealth.value = 3f;
            var scaling = ScriptableObject.CreateInstance<CharacterStatScalingConfig>();
            // Both dodge caps are raised to 1 in this scaling config, which is passed to LoadScene
            // in place of the default.
            scaling.maxDodgeChance = scaling.maxDodgeChanceFinal = 1f;
            var character = LoadScene(Hero(stat =>
                {
                    stat.goldStart = 30;
                    stat.armor = 1f;
                    stat.dodgeChance = 100f;
                },
                Perk(CharacterPerk.PerkType.ADD_DYNAMIC_WITH_STATID, PowerUpStatID.HealHP, 0f, dodgesToHealth)), scaling);
            var coin = Item<InventoryItemData>();
            // The converter sits on the item's native resolvers, so its armor arrives only once
            // the coin is placed.
            coin.nativeResolvers.Add(goldToArmor);

            Place(character, coin, 0, 0);
            // 30 starting gold at 0.1 per gold adds 3 to the base armor of 1.
            Assert.Equal(4f, Stats.Armor);
            character.AddGold(20);
            // 30 + 20 = 50 gold at 0.1 each adds 5, so armor is 6.
            Assert.Equal(6f, Stats.Armor);

            // Every hit is dodged; each dodge on this floor is worth 3 max health.
            character.AddDamage(5f);
            character.AddDamage(5f);
            Assert.Equal(2, Stats.DodgeCountPerFloor);
            // Two dodges at 3 each add 6 to the base max health of 20.
            Assert.Equal(26f, Stats.MaxHealth);
            character.HandleEndLevel();
            // Ending the level resets the per-floor dodges, and max health falls back to 20.
            Assert.Equal(20f, Stats.MaxHealth);
        }

        [Fact]
        public void HealthAndAccelerationResolversMapTheirInputsToABonus()
        {
            var character = LoadScene(Hero(null));
            // The single placed item makes the ItemCount dynamic stat 1.
            Place(character, Item<InventoryItemData>(), 0, 0);
            // The cast shows that the character manager is also the hero movement provider the
            // resolvers take.
            var moves = (IHeroMovementProvider)character;
            var linear = ScriptableObject.CreateInstance<CurrentHealthConverter>();
            linear.healthCondition = HealthCondition.MaxHealth;
            linear.healthCalculationMethod = HealthCalculationMethod.CurrentHealthPercentage;
            linear.value = 2f;
            linear.healthPercentage = 10f;
            linear.valueAtMaxHealth = 5f;
            linear.bonusMultiplyAtMaxHealth = 2f;
            linear.dynamicStatID = DynamicStatID.ItemCount;
            var threshold = ScriptableObject.CreateInstance<CurrentHealthConverter>();
            threshold.healthCondition = HealthCondition.GreaterOrEqual;
            threshold.threshold = 75f;
            threshold.dynamicStatID = DynamicStatID.ItemCount;
            var accelerator = ScriptableObject.CreateInstance<AcceleratorSpeedResolver>();
            accelerator.accelerationTimeRange = new Vector2(0f, 2f);
            accelerator.speedBonusRange = new Vector2(10f, 30f);

            // Full health: (5 + 1 item) * 2; at or above 75%: the item count.
            Assert.Equal(12f, linear.Resolve(Stats, moves, null, null));
            Assert.Equal(1f, threshold.Resolve(Stats, moves, null, null));
            // 10 damage leaves 10 of 20 health, which is 50%.
            character.AddDamage(10f);
            // Half health: 2 per 10% of health.
            Assert.Equal(10f, linear.Resolve(Stats, moves, null, null), 3);
            // 50% is below the 75 threshold, so the threshold resolver gives 0.
            Assert.Equal(0f, threshold.Resolve(Stats, moves, null, null));

            // This is the HeroMovement on the spawned hero prefab; its private acceleration timer
            // is what the accelerator reads.
            var movement = TAGameManager.Instance.HeroTransform.GetComponent<HeroMovement>();
            Set(movement, "_accelerationTimer", 1f);
            // A timer of 1 is halfway through the 0 to 2 range, so the bonus is halfway between 10
            // and 30.
            Assert.Equal(20f, accelerator.Resolve(Stats, moves, null, null));
            Set(movement, "_accelerationTimer", 5f);
            // A timer of 5 is past the end of the range, and the bonus stays at the top value of
            // 30.
            Assert.Equal(30f, accelerator.Resolve(Stats, moves, null, null));
        }
    }
}
