using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using MoreMountains.Feedbacks;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : EngineTest
    {
        private GameConfig _config;
        private InventoryItemManifest _manifest;
        private CharacterData _character;
        private TAGameManager _gameManager;
        private CharacterManager _characterManager;
        private LevelManager _levelManager;
        private UIInventoryManagementScreen _screen;
        private UIShopPresenter _presenter;
        private InventoryGrid _grid;
        private UberButton _rollButton;
        private Button _nextLevelButton;

        private ItemRarityTable Table => _manifest.itemRarityTable;
        private List<UIShopItem3D> Offers => _presenter.Items3D;

        [Fact]
        public void OffersTakeTheTierTheRarityTableWeightsForTheFloor()
        {
            Data();
            Table.levelTierChances = new List<ItemRarityTable.LevelTierChance>
            {
                new ItemRarityTable.LevelTierChance { level = 0, tierWeights = new List<float> { 1f, 0f, 0f, 0f } },
                new ItemRarityTable.LevelTierChance { level = 1, tierWeights = new List<float> { 0f, 0f, 1f, 0f } }
            };
            OpenShop();

            Assert.Equal(5, Offers.Count);
            Assert.All(Offers, offer => Assert.Equal(ItemRarity.Common, offer.InstancedItem.Rarity));

            NextFloor();

            Assert.Equal(1, _levelManager.CurrentLevel);
            Assert.Equal(5, Offers.Count);
            Assert.All(Offers, offer => Assert.Equal(ItemRarity.Epic, offer.InstancedItem.Rarity));
        }

        [Fact]
        public void TheHerosLuckScalesTheTierWeights()
        {
            Data();
            _character.stat.luck = 100f;
            Table.luckBonusPerPoint = new List<float> { -0.01f, 0.01f, 0f, 0f };
            Table.levelTierChances = new List<ItemRarityTable.LevelTierChance>
            {
                new ItemRarityTable.LevelTierChance { level = 0, tierWeights = new List<float> { 1f, 1f, 0f, 0f } }
            };
            OpenShop();

            Assert.Equal(5, Offers.Count);
            Assert.All(Offers, offer => Assert.Equal(ItemRarity.Rare, offer.InstancedItem.Rarity));
        }

        [Fact]
        public void BuyingTakesThePriceAndIsRefusedWhenTheGoldIsShort()
        {
            Data();
            _character.stat.goldStart = 25;
            _character.stat.itemPrice = -50f;
            foreach (var item in _manifest.items)
            {
                Set(item, "price", 30);
            }
            OpenShop();
            var bought = Offers[0];
            var refused = Offers[1];

            Assert.Equal("15g", Get<TextMeshPro>(bought, "textItemPrice").text);
            Buy(bought);

            Assert.Equal(10, _characterManager.Gold);
            Assert.Equal(new[] { bought.InstancedItem }, _grid.AllInstancedItems());
            Assert.False(bought);
            Assert.DoesNotContain(bought, Offers);

            Buy(refused);

            Assert.Equal(10, _characterManager.Gold);
            Assert.Single(_grid.AllInstancedItems());
            Assert.True(refused);
            Assert.Contains(refused, Offers);
        }

        [Fact]
        public void EachConsumableBoughtRaisesItsNextPrice()
        {
            Data();
            _manifest.items.RemoveAll(item => item.name == "Belt");
            var potion = _manifest.items.Find(item => item.name == "Ring");
            potion.isConsumable = true;
            potion.inflationRate = 0.5f;
            OpenShop();
            Func<UIShopItem3D> offer = () => Offers.Single(o => o.InstancedItem.ItemData == potion);
            Assert.Equal("10g", Get<TextMeshPro>(offer(), "textItemPrice").text);

            Buy(offer());
            Reroll();

            Assert.Equal(100 - 10 - 1, _characterManager.Gold);
            Assert.Equal("15g", Get<TextMeshPro>(offer(), "textItemPrice").text);
            Buy(offer());
            Assert.Equal(100 - 10 - 1 - 15, _characterManager.Gold);
        }

        [Fact]
        public void ABuyThatFindsNoRoomInTheInventoryTakesNoGold()
        {
            Data();
            _character.startingInventoryMask.mask = new bool[1, 1] { { true } };
            OpenShop();
            var placed = Offers[0];
            var unplaced = Offers[1];

            Buy(placed);
            Buy(unplaced);

            Assert.Equal(90, _characterManager.Gold);
            Assert.Equal(new[] { placed.InstancedItem }, _grid.AllInstancedItems());
            Assert.Contains(unplaced, Offers);
        }

        [Fact]
        public void ALockedOfferStaysThroughARerollAndAnUnlockedOneGoes()
        {
            Data();
            OpenShop();
            var locked = Offers[2];
            var item = locked.InstancedItem;
            var spot = locked.transform.parent;

            Get<ButtonBuy>(locked, "buyButton").MouseDown(1);
            Reroll();

            Assert.True(locked.IsLock);
            Assert.True(locked);
            Assert.Same(item, locked.InstancedItem);
            Assert.Same(spot, locked.transform.parent);
            Assert.Equal(5, Offers.Count);
            var others = Offers.Where(offer => offer != locked).ToList();
            Assert.All(others, offer => Assert.NotSame(item.ItemData, offer.InstancedItem.ItemData));

            Get<ButtonBuy>(locked, "buyButton").MouseDown(1);
            Reroll();

            Assert.False(locked);
            Assert.Equal(5, Offers.Count);
        }

        [Fact]
        public void EachRerollCostsMoreAndARerollIsRefusedWhenTheGoldIsShort()
        {
            Data();
            _character.stat.goldStart = 10;
            Table.baseRollCost = 2;
            Table.rollCostPerLevel = 1;
            Table.rollCostPerReroll = 3;
            OpenShop();
            Assert.EndsWith(">2g", _rollButton.Text.text);

            Reroll();
            Assert.Equal(8, _characterManager.Gold);
            Assert.EndsWith(">5g", _rollButton.Text.text);

            Reroll();
            Assert.Equal(3, _characterManager.Gold);
            Assert.EndsWith(">8g", _rollButton.Text.text);
            Assert.False(_rollButton.IsInteractable);

            var shown = Offers.Select(offer => offer.InstancedItem).ToList();
            Reroll();
            Assert.Equal(3, _characterManager.Gold);
            Assert.Equal(shown, Offers.Select(offer => offer.InstancedItem));
        }

        [Fact]
        public void AFreeRerollCostsNothingAndLeavesThePriceWhereItWas()
        {
            Data();
            _character.stat.freeRoll = 1;
            Table.baseRollCost = 2;
            Table.rollCostPerReroll = 3;
            OpenShop();
            var shown = Offers.Select(offer => offer.InstancedItem).ToList();
            Assert.EndsWith(">0g", _rollButton.Text.text);

            Reroll();

            Assert.Equal(100, _characterManager.Gold);
            Assert.DoesNotContain(Offers, offer => shown.Contains(offer.InstancedItem));
            Assert.EndsWith(">2g", _rollButton.Text.text);
            Reroll();
            Assert.Equal(98, _characterManager.Gold);
        }

        [Fact]
        public void ASecondRunRollsEachAccessoryOnce()
        {
            Data();
            OpenShop();
            _gameManager.StartRun();

            var accessories = UnityEngine.Object.FindObjectOfType<ItemRollService>()
                .RollAccessories(new List<InstancedItem>(), 8, 0, new ItemRarityTable.LuckChance());

            Assert.Equal(4, accessories.Count);
            Assert.Equal(4, accessories.Select(item => item.ItemData).Distinct().Count());
        }

        [Fact]
        public void TheRerollCostStartsOverAtTheNextFloorsShop()
        {
            Data();
            Table.baseRollCost = 2;
            Table.rollCostPerLevel = 1;
            Table.rollCostPerReroll = 3;
            OpenShop();
            Reroll();
            Reroll();

            NextFloor();

            Assert.EndsWith(">3g", _rollButton.Text.text);
            Reroll();
            Assert.Equal(100 - 2 - 5 - 3, _characterManager.Gold);
        }

        private void Reroll()
        {
            _rollButton.Button.onClick.Invoke();
            Step();
        }

        private void Buy(UIShopItem3D offer)
        {
            Get<ButtonBuy>(offer, "buyButton").MouseDown(0);
            Step();
        }

        /// <summary>
        /// The data assets: a shop of three weapons (one tag) and four accessories, each 10 gold at the
        /// lowest tier; a shop shows three accessories and two weapons; the hero starts with 100 gold.
        /// </summary>
        private void Data()
        {
            _config = Asset<GameConfig>("GameConfig");
            _config.itemFilter = new ItemFilter();
            _config.numberTemporaryPosition = 0;
            Set(_config, "armoryManifestMain", ScriptableObject.CreateInstance<ArmoryRoomItemManifest>());
            Asset<EntityPropManifest>("Manifests/EntityPropManifest");
            _manifest = Asset<InventoryItemManifest>("Manifests/InventoryItemManifest");
            var blade = ScriptableObject.CreateInstance<ItemTag>();
            blade._id = "Blade";
            foreach (var name in new[] { "Sword", "Axe", "Mace", "Ring", "Amulet", "Boots", "Belt" })
            {
                var item = name == "Sword" || name == "Axe" || name == "Mace" ? ScriptableObject.CreateInstance<InventoryWeaponData>() : ScriptableObject.CreateInstance<InventoryItemData>();
                item.name = name;
                var model = EngineLoop.Prefab(name);
                var shape = new GameObject("Model");
                shape.transform.SetParent(model.transform);
                var mesh = new GameObject("Mesh", typeof(MeshRenderer));
                mesh.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                mesh.transform.SetParent(shape.transform);
                model.AddComponent<GridItemController>();
                item.gridPrefab = model;
                if (item is InventoryWeaponData)
                {
                    item.tags.Add(blade);
                    item.mountedPrefab = shape;
                }
                _manifest.items.Add(item);
            }
            Table.itemCountRanges = new List<ItemRarityTable.ItemCountRange> { new ItemRarityTable.ItemCountRange { itemMin = 3, itemMax = 3 } };
            Asset<PassiveDataManifest>("Manifests/PassiveDataManifest");
            Asset<CharacterDataManifest>("Manifests/CharacterDataManifest");
            Asset<ConditionManifest>("Manifests/ConditionManifest_MAIN").list = new List<UnlockableEntry>();
            Asset<StatManifest>("Manifests/StatManifest");
            _character = ScriptableObject.CreateInstance<CharacterData>();
            _character.stat.goldStart = 100;
            _character.startingInventoryMask = ScriptableObject.CreateInstance<ScriptableMask>();
            _character.startingInventoryMask.mask = new bool[3, 2] { { true, true }, { true, true }, { true, true } };
        }

        /// <summary>
        /// Loads the game scene, picks the hero and starts the run; its first floor has no enemies, so
        /// it is cleared at once and the shop opens.
        /// </summary>
        private void OpenShop()
        {
            BuildScene();
            Step();
            DataManager.Instance.SelectedCharacter = _character;
            _gameManager.ReloadCharacter(true);
            _gameManager.StartRun();
            WaitForShop();
        }

        /// <summary>
        /// Leaves the shop by its next-level button; the next floor is cleared at once too.
        /// </summary>
        private void NextFloor()
        {
            _nextLevelButton.onClick.Invoke();
            for (int i = 0; i < 600 && _screen.gameObject.activeSelf; i++)
            {
                Step();
            }
            WaitForShop();
        }

        /// <summary>
        /// Runs frames until the floor-clear routine has shown the shop, then one more for its offers' Start.
        /// </summary>
        private void WaitForShop()
        {
            for (int i = 0; i < 600 && !(_screen.gameObject.activeSelf && _screen.InventoryState == InventoryState.Active); i++)
            {
                Step();
            }
            Assert.Equal(InventoryState.Active, _screen.InventoryState);
            Step();
        }

        /// <summary>
        /// The game scene as far as the shop needs it: the managers the GameLifetimeScope finds and
        /// registers, the game manager (initialising the grid, the roll service and the inventory
        /// screen), the character on its inventory grid, the inventory screen with its shop presenter
        /// and offer spots, and a hero prefab the game manager loads.
        /// </summary>
        private void BuildScene()
        {
            var enemyManifest = ScriptableObject.CreateInstance<EnemyManifest>();
            var hero = EngineLoop.Prefab("Hero");
            hero.AddComponent<Hero>();
            hero.AddComponent<HeroMovement>();
            hero.AddComponent<PointContainer>();
            hero.AddComponent<MountingManager>();
            var anchors = hero.AddComponent<AnchoringManager>();
            var profile = ScriptableObject.CreateInstance<AnchorProfile>();
            profile.layers.Add(new AnchorProfile.AnchorLayer());
            Set(anchors, "anchorProfile", profile);
            foreach (var container in new[] { "containerTransform", "persistentContainerTransform" })
            {
                var child = new GameObject(container);
                child.transform.SetParent(hero.transform);
                Set(anchors, container, child.transform);
            }
            var ring = EngineLoop.Prefab("RingController");
            ring.AddComponent<RingAnchorController>();
            EngineLoop.RegisterAsset("Prefabs/RingController", ring);
            EngineLoop.RegisterAsset("Hero", hero);
            _character.characterPrefab = new UnityEngine.AddressableAssets.AssetReference("Hero");

            EngineLoop.Load(() =>
            {
                var services = new GameObject("Services");
                services.AddComponent<CollectorManager>();
                var viewMode = services.AddComponent<ViewModeManager>();
                Set(viewMode, "mainCamera", Add<Camera>("MainCamera"));
                foreach (var camera in new[] { "camDefaultMode", "camInventoryMode", "camArmoryMode" })
                {
                    Set(viewMode, camera, Add<CinemachineVirtualCamera>(camera));
                }
                Set(viewMode, "mainVolume", Volume());
                Set(viewMode, "volumeInventoryMode", Volume());
                Set(viewMode, "targetTransformsDefaultMode", new List<Transform>());
                Set(viewMode, "targetTransformsInventoryMode", new List<Transform>());
                services.AddComponent<CursorSetter>();
                var effects = services.AddComponent<ScreenEffectManager>();
                Set(effects, "_targetVolume", Volume());
                Set(effects, "_secondTargetVolume", Volume());
                Set(effects, "effects", new List<ScreenEffectManager.TransitionEffectConfiguration>
                {
                    new ScreenEffectManager.TransitionEffectConfiguration { effectID = TransitionEffect.Slash, duration = 0.1f },
                    new ScreenEffectManager.TransitionEffectConfiguration { effectID = TransitionEffect.FadeOut, duration = 0.1f }
                });
                var menu = services.AddComponent<MainMenuManager>();
                Set(menu, "globalVolume", Volume());
                Set(menu, "mainMenuVolume", Volume());
                var theme = ScriptableObject.CreateInstance<ThematicProfile>();
                theme.colorThemeChances = theme.floorChances = theme.wallChances = theme.railingChances = new List<ThematicChance>();
                theme.colorData = new List<ThematicColorData> { new ThematicColorData() };
                var thematic = services.AddComponent<ThematicController>();
                Set(thematic, "thematicProfile", theme);
                Set(thematic, "mapMaterial", new Material((Shader)null));
                services.AddComponent<AutoGameMaster>();
                Set(Add<GameLifetimeScope>("GameLifetimeScope"), "autoRegisterComponents", new List<Transform> { services.transform });

                Set(Add<DataManager>("DataManager"), "enemyManifest", enemyManifest);
                var stateMachine = Add<GameStateMachine>("GameStateMachine");
                _levelManager = Add<LevelManager>("LevelManager");
                Add<MapGenerator>("MapGenerator");
                var sound = Add<SoundManager>("SoundManager");
                sound.gameObject.AddComponent<AudioSource>();
                sound.soundCollection = ScriptableObject.CreateInstance<SoundCollection>();
                sound.soundCollection.sounds = new List<GameSoundElement>();
                var cursor = Add<CursorManager>("CursorManager");
                Add<UIGetInputRewired>("UIGetInputRewired");
                Add<BonusPowerUpRuntimeManager>("BonusPowerUpRuntimeManager");
                Set(Add<SpawnPropManager>("SpawnPropManager"), "_data", ScriptableObject.CreateInstance<SpawnPropData>());
                Add<ChestSpawner>("ChestSpawner");
                var breakables = Add<BreakablePropManager>("BreakablePropManager");
                Set(breakables, "chestDustPrefab", EngineLoop.Prefab("ChestDust"));
                Set(breakables, "breakChestPieceDustPrefab", EngineLoop.Prefab("PieceDust"));
                Set(Add<LightEffectManager>("LightEffectManager"), "_lightEffectConfigurations",
                    new List<LightEffectManager.LightEffectConfiguration> { new LightEffectManager.LightEffectConfiguration() });
                Add<EntityPropProvider>("EntityPropProvider");
                var spawner = Add<AutoSpawnManager>("AutoSpawnManager");
                Set(spawner, "indiPrefabs", EngineLoop.Prefab("Indicator"));
                Set(spawner, "vfxEliteEnemyPrefab", EngineLoop.Prefab("EliteVfx"));
                _grid = Grid(out var gridScreen);
                var temporary = Add<InventoryTemporaryPosition>("InventoryTemporaryPosition");
                Set(temporary, "_temporaryPositionData", new List<PositionShop3DData>());
                Set(temporary, "backgroundContainerTransform", Get<Transform>(_grid, "backgroundContainerTransform"));

                var characterObject = new GameObject("CharacterManager");
                Set(characterObject.AddComponent<DPSTracker>(), "itemManifest", _manifest);
                characterObject.AddComponent<LifeStealTracker>();
                _characterManager = characterObject.AddComponent<CharacterManager>();
                Set(_characterManager, "inventoryItemManifest", _manifest);
                var characters = ScriptableObject.CreateInstance<CharacterDataManifest>();
                var archetype = ScriptableObject.CreateInstance<CharacterArchetypeData>();
                archetype.aspects.Add(_character);
                characters.archetypes.Add(archetype);
                Set(_characterManager, "characterDataManifest", characters);
                Set(_characterManager, "tagManifest", ScriptableObject.CreateInstance<TagManifest>());
                Set(_characterManager, "statScalingConfig", ScriptableObject.CreateInstance<CharacterStatScalingConfig>());
                Set(_characterManager, "passiveDataManifest", ScriptableObject.CreateInstance<PassiveDataManifest>());
                Set(_characterManager, "characterActions", new List<CharacterActionDefinition>());
                Set(_characterManager, "_aimingMode", ScriptableObject.CreateInstance<IntVariable>());
                Set(_characterManager, "_cameraShake", ScriptableObject.CreateInstance<IntVariable>());
                Set(_characterManager, "inventoryGrid", _grid);

                _screen = gridScreen.AddComponent<UIInventoryManagementScreen>();
                gridScreen.AddComponent<CanvasGroup>();
                var shop = new GameObject("Shop");
                var rollService = shop.AddComponent<ItemRollService>();
                Set(rollService, "inventoryItemManifest", _manifest);
                Set(rollService, "gameConfig", _config);
                _presenter = shop.AddComponent<UIShopPresenter>();
                Set(_presenter, "item3DPrefab", ShopItemPrefab());
                Add<InventoryDragDropManager>("InventoryDragDropManager");
                Set(_screen, "itemRollService", rollService);
                Set(_screen, "characterInventoryGrid", _grid);
                Set(_screen, "shopPresenter", _presenter);
                Set(_screen, "inventoryItemManifest", _manifest);
                Set(_screen, "uiLevelupController", LevelUpPrompt(gridScreen.transform));
                Set(_screen, "inventoryCombiner", gridScreen.AddComponent<InventoryCombiner>());
                Set(_screen, "feedbackLevelUpActivate", gridScreen.AddComponent<MMFeedbacks>());
                Set(_screen, "feedbackLevelUpDeactivate", gridScreen.AddComponent<MMFeedbacks>());
                Set(_screen, "promptContainer", new GameObject("Prompt").transform);
                _nextLevelButton = Add<Button>("NextLevel");
                Set(_screen, "btnNextLevel", _nextLevelButton);
                _rollButton = Uber("Roll");
                Set(_screen, "btnRoll", _rollButton);
                var wipe = Add<UITransitionController>("Wipe");
                var wipeImage = wipe.gameObject.AddComponent<Image>();
                wipeImage.material = new Material((Shader)null);
                Set(wipe, "targetGraphic", wipeImage);
                Set(_screen, "transitionController", wipe);
                Set(_screen, "txtGold", Add<TextMeshProUGUI>("Gold"));
                Set(_screen, "txtDiff", Add<TextMeshProUGUI>("Difficulty"));
                Set(_screen, "inventoryMovement", gridScreen.GetComponent<InventoryMovement>());
                Set(_screen, "uiItemInfo", ItemInfo());
                Set(_screen, "characterClassPreviewInfo", ClassPreview());
                var statPanel = Add<UIDescriptionStatManager>("StatPanel");
                Set(statPanel, "_descriptionStat", Add<UIDescriptionStat>("StatDescription", statPanel.transform));
                Set(_screen, "uiStatPanel", statPanel.gameObject.AddComponent<UIStatPanel>());
                Set(statPanel.GetComponent<UIStatPanel>(), "contentTransform", new GameObject("Stats").transform);
                Set(_screen, "EventLanguageChange", ScriptableObject.CreateInstance<VoidEvent>());
                ShopPositions(out var layout);
                Set(_screen, "_resolutionData", layout);

                _gameManager = Add<TAGameManager>("TAGameManager");
                Set(_gameManager, "selectedDifficulty", ScriptableObject.CreateInstance<DifficultyModifierData>());
                Set(_gameManager, "defaultHeroData", _character);
                Set(_gameManager, "characterManager", _characterManager);
                Set(_gameManager, "levelManager", _levelManager);
                Set(_gameManager, "mainMenuManager", menu);
                Set(_gameManager, "uiInventoryManagement", _screen);
                Set(_gameManager, "gameStateMachine", stateMachine);
                Set(_gameManager, "autoInitializationList", new List<Transform> { _grid.transform, shop.transform, gridScreen.transform });
                Set(_gameManager, "_gameConfig", _config);
                Set(_gameManager, "_trackingCamera", Add<CinemachineVirtualCamera>("Camera"));
                Set(_gameManager, "sceneReadyVariable", ScriptableObject.CreateInstance<BoolVariable>());
                Set(_gameManager, "i2Loader", EngineLoop.Prefab("I2Loader"));
                Set(_gameManager, "_damageNumberScale", ScriptableObject.CreateInstance<FloatVariable>());
                Set(_gameManager, "levelDataManifest", Floors());
                Set(_gameManager, "enemyManifest", enemyManifest);
                var victory = Add<UILevelVictory>("UILevelVictory");
                Set(victory, "tfVictory", new GameObject("Victory").transform);
                Set(victory, "tweenAppearAnimation", victory.gameObject.AddComponent<DG.Tweening.DOTweenAnimation>());
                Set(_gameManager, "uiLevelVictory", victory);
                // Their frames read devices and menus this scene has none of; they still wake and register.
                foreach (var loop in new Behaviour[] { _gameManager, gridScreen.GetComponent<InventoryMovement>(), cursor, temporary })
                {
                    loop.enabled = false;
                }
            });
        }

        private static SuperInventoryGrid Grid(out GameObject screen)
        {
            var cellPrefab = EngineLoop.Prefab("Cell");
            var cellBackground = new GameObject("Background", typeof(MeshRenderer));
            cellBackground.transform.SetParent(cellPrefab.transform);
            Set(cellPrefab.AddComponent<GridSlotView3D>(), "backgroundTransform", cellBackground.transform);
            var placedPrefab = EngineLoop.Prefab("PlacedItem");
            Set(placedPrefab.AddComponent<GridPlacedItem>(), "mode", GridPlacedItemMode.ThreeD);
            var highlightPrefab = EngineLoop.Prefab("Highlight");
            highlightPrefab.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);

            screen = new GameObject("InventoryScreen");
            var grid = Add<SuperInventoryGrid>("CharacterInventoryGrid", screen.transform);
            var highlighter = Add<InventoryHighlighter>("Highlighter");
            Set(grid, "growMode", InventoryGrowMode.GrowFromMask);
            Set(grid, "inventoryType", InventoryGridType.PlayerInventory);
            Set(grid, "cellSize", 1f);
            Set(grid, "placedItemPrefab", placedPrefab.GetComponent<GridPlacedItem>());
            Set(grid, "backgroundContainerTransform", new GameObject("Cells").transform);
            Set(grid, "cell3dPrefab", cellPrefab);
            Set(grid, "itemContainerTransform", new GameObject("Items").transform);
            Set(grid, "uiContainerTransform", new GameObject("UI").transform);
            Set(grid, "inventoryHighlighter", highlighter);
            Set(highlighter, "targetInventory", grid);
            Set(highlighter, "highlightPrefab", highlightPrefab);
            Set(highlighter, "highlightCellPrefab", highlightPrefab);
            Set(highlighter, "renderMaterial", new Material((Shader)null));
            var movement = screen.AddComponent<InventoryMovement>();
            Set(movement, "inventoryGrid", grid);
            return grid;
        }

        /// <summary>
        /// The shop's five offer spots in three groups beside the chest, with the layout that places them.
        /// </summary>
        private static ShopItem3DPosition ShopPositions(out ResolutionData layout)
        {
            var positions = Add<ShopItem3DPosition>("ShopItem3DPosition");
            Set(positions, "lightObject", Add<Light>("ShopLight").gameObject);
            var definition = new ResolutionDefinition { shopRatioScale = 0f };
            var groups = new List<PositionShop3DData>();
            var spots = new List<PositionShop3DData>();
            for (int i = 0; i < 5; i++)
            {
                if (i < 3)
                {
                    groups.Add(new PositionShop3DData { transform = new GameObject("Group" + i).transform });
                    definition.shopItem3DPositions.listPositionContainItemShop3D.Add(new Vector3(i, 0f, 0f));
                }
                spots.Add(new PositionShop3DData { transform = new GameObject("Spot" + i).transform });
                definition.shopItem3DPositions.listPositionItemShop3D.Add(new Vector3(i, 0f, 1f));
            }
            Set(positions, "_groupContainerSpawnPosition", groups);
            Set(positions, "_listSpawnItem3DPosition", spots);
            var chest = Add<DynamicChestController>("Chest");
            foreach (var part in new[] { "boardLayerTransform", "chestTransform", "lidTransform" })
            {
                var renderer = Add<MeshRenderer>(part, chest.transform);
                renderer.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                renderer.sharedMaterial = new Material((Shader)null);
                Set(chest, part, renderer.transform);
            }
            Set(positions, "_dynamicChestController", chest);
            layout = ScriptableObject.CreateInstance<ResolutionData>();
            Set(layout, "definitions", new List<ResolutionDefinition> { definition });
            return positions;
        }

        /// <summary>
        /// One floor, used for every level: an empty 4 x 4 room.
        /// </summary>
        internal static LevelDataManifest Floors()
        {
            var map = ScriptableObject.CreateInstance<MapData>();
            map.mainMapData = ScriptableObject.CreateInstance<MapPiecesData>();
            map.mainMapData.setChanceData.Add(new DataSetChance { setID = 0, chance = 1 });
            foreach (var piece in new[] { PieceID.Floor, PieceID.WallUp, PieceID.WallDown, PieceID.WallLeft, PieceID.WallRight })
            {
                var prefab = new PiecePrefabData { prefab = EngineLoop.Prefab(piece.ToString()), chance = 1, placePositions = new List<PlacePosition>() };
                map.mainMapData.mapPiecesData.Add(new PieceData
                {
                    pieceID = piece,
                    prefabsDataSet = new List<PiecePrefabDataSet> { new PiecePrefabDataSet { numbersHeight = 1, piecesPrefabData = new List<PiecePrefabData> { prefab } } }
                });
            }
            var level = ScriptableObject.CreateInstance<LevelData>();
            level.chestData = new ChestConfig { animationCurve = new AnimationCurve() };
            level.mapData = new MapConfig { mapData = map, roomSize = new Vector2Int(4, 4), tileSize = 4, numbersHeight = 1 };
            var floors = ScriptableObject.CreateInstance<LevelDataManifest>();
            Set(floors, "levelDatas", new List<LevelData> { level });
            return floors;
        }

        /// <summary>
        /// The character header of the inventory screen: class and archetype labels, icon, hover frame and perk panel.
        /// </summary>
        private static UICharacterClassPreviewInfo ClassPreview()
        {
            var preview = Add<UICharacterClassPreviewInfo>("ClassPreview");
            preview.gameObject.AddComponent<HorizontalLayoutGroup>();
            foreach (var label in new[] { "txtArchetypeName", "txtClassName" })
            {
                var text = Add<TextMeshProUGUI>(label, preview.transform);
                text.gameObject.AddComponent<LayoutElement>();
                text.gameObject.AddComponent<I2.Loc.Localize>();
                Set(preview, label, text);
            }
            Set(preview, "icon", Add<Image>("Icon", preview.transform));
            var hover = Add<RectTransform>("Hover", preview.transform);
            Set(preview, "hover", hover.gameObject.AddComponent<Image>());
            Set(preview, "_rectTransformPreviewInfo", preview.gameObject.AddComponent<RectTransform>());
            Set(preview, "_pointer", Add<UIHandlePointer>("Pointer", preview.transform));
            var perks = Add<UICharacterInfoPanel>("Perks", preview.transform);
            Set(perks, "_difficultyManifest", ScriptableObject.CreateInstance<DifficultyManifest>());
            Set(preview, "_inforPerk", perks);
            return preview;
        }

        /// <summary>
        /// The item tooltip with its context menu and tag-bonus panel.
        /// </summary>
        private static UIItemInfo ItemInfo()
        {
            var info = Add<RectTransform>("ItemInfo").gameObject.AddComponent<UIItemInfo>();
            Set(info, "canvasGroup", info.gameObject.AddComponent<CanvasGroup>());
            var content = Add<RectTransform>("Content", info.transform);
            content.gameObject.AddComponent<VerticalLayoutGroup>();
            Set(info, "contentTransform", content);
            var bonus = Add<RectTransform>("Bonus", info.transform);
            Set(bonus.gameObject.AddComponent<UIInforBounsPanel>(), "canvasGroup", bonus.gameObject.AddComponent<CanvasGroup>());
            Set(info, "rectInforBonusPanel", bonus);
            Set(info, "contextMenu", Add<UIContextMenu>("ContextMenu", info.transform));
            return info;
        }

        /// <summary>
        /// One offer on a spot: its model container, price label and 3D buy button.
        /// </summary>
        private static UIShopItem3D ShopItemPrefab()
        {
            var prefab = EngineLoop.Prefab("ShopItem");
            var offer = prefab.AddComponent<UIShopItem3D>();
            var container = new GameObject("Container");
            container.transform.SetParent(prefab.transform);
            Set(offer, "itemContainer", container.transform);
            Set(offer, "animationItemDynamic", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
            var price = new GameObject("Price").AddComponent<TextMeshPro>();
            price.transform.SetParent(prefab.transform);
            Set(offer, "textItemPrice", price);
            var buy = new GameObject("Buy").AddComponent<ButtonBuy>();
            buy.transform.SetParent(prefab.transform);
            Set(buy, "textPrice", price);
            Set(offer, "buyButton", buy);
            return offer;
        }

        private static InventoryLevelUpController LevelUpPrompt(Transform parent)
        {
            var screen = Add<InventoryLevelUpController>("LevelUp", parent);
            foreach (var field in new[] { "feedbackBeginLevelUp", "feedbackFinishLevelUp" })
            {
                Set(screen, field, screen.gameObject.AddComponent<MMF_Player>());
            }
            Set(screen, "btnReroll", Uber("LevelUpReroll"));
            Set(screen, "EventLanguageChange", ScriptableObject.CreateInstance<VoidEvent>());
            return screen;
        }

        private static UberButton Uber(string name)
        {
            var button = Add<UberButton>(name);
            Set(button, "button", button.gameObject.AddComponent<Button>());
            Set(button, "text", Add<TextMeshProUGUI>(name + "Text", button.transform));
            return button;
        }

        private static UnityEngine.Rendering.Volume Volume()
        {
            var volume = Add<UnityEngine.Rendering.Volume>("Volume");
            volume.profile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            volume.profile.components.Add(ScriptableObject.CreateInstance<SCPE.Transition>());
            volume.profile.components.Add(ScriptableObject.CreateInstance<SCPE.Overlay>());
            return volume;
        }

        private static T Asset<T>(string path) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            EngineLoop.RegisterAsset(path, asset);
            return asset;
        }

        private static T Add<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go.AddComponent<T>();
        }
    }
}
