using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using I2.Loc;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using SCPE;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static GameStart.GameScenes;

namespace GameStart
{
    /// <summary>
    /// The "Game" scene: the container scope, the game flow and every manager it finds, the 3D
    /// inventory and shop, the UI screens they drive, with their serialized references set. No
    /// art: empty objects, blank meshes and materials.
    /// </summary>
    public static partial class GameScene
    {
        public static void Build(GameData data)
        {
            // Camera and post-processing.
            var camera = Add<Camera>("Main Camera");
            camera.tag = "MainCamera";
            // The run's camera, whose follow offset the camera angles set.
            var trackingCamera = Add<CinemachineVirtualCamera>("Tracking Camera");
            AddTo<CinemachineTransposer>(trackingCamera.gameObject);
            // Its colour adjustments carry the brightness.
            var globalVolume = Add<Volume>("Global Volume");
            globalVolume.profile = GameData.Profile(typeof(Overlay), typeof(ColorAdjustments));
            var menuVolume = Add<Volume>("Main Menu Volume");
            menuVolume.profile = GameData.Profile(typeof(Overlay));
            var transitionVolume = Add<Volume>("Transition Volume");
            transitionVolume.profile = GameData.Profile(typeof(Transition), typeof(Overlay));

            // Managers registered by their [AutoContainerRegister] attribute, each on its own object.
            var gameMaster = Add<AutoGameMaster>("AutoGameMaster");
            AddTo<ThematicController>(gameMaster.gameObject)
                .Set("thematicProfile", data.thematicProfile)
                .Set("mapMaterial", GameData.Material());
            var collector = Add<CollectorManager>("CollectorManager");
            var inventoryVolume = Add<Volume>("Inventory Volume");
            inventoryVolume.profile = GameData.Profile();
            var viewMode = Add<ViewModeManager>("ViewModeManager")
                .Set("mainCamera", camera)
                .Set("camDefaultMode", trackingCamera)
                .Set("camInventoryMode", Add<CinemachineVirtualCamera>("Inventory Camera"))
                .Set("camArmoryMode", Add<CinemachineVirtualCamera>("Armory Camera"))
                .Set("mainVolume", globalVolume)
                .Set("volumeInventoryMode", inventoryVolume);
            var screenEffects = Add<ScreenEffectManager>("ScreenEffectManager")
                .Set("_targetVolume", transitionVolume)
                .Set("_secondTargetVolume", globalVolume)
                .Set("effects", data.transitionEffects);
            var menuRoot = new GameObject("Main Menu Root");
            menuRoot.SetActive(false);
            var mainMenu = Add<MainMenuManager>("MainMenuManager")
                .Set("compositionPrefab", MainMenu())
                .Set("globalVolume", globalVolume)
                .Set("mainMenuVolume", menuVolume)
                .Set("camera", camera)
                .Set("_rootTransform", menuRoot.transform);
            var cursorSetter = Add<CursorSetter>("CursorSetter");
            Add<GameLifetimeScope>("GameLifetimeScope").Set("autoRegisterComponents", new List<Transform>
            {
                gameMaster.transform, collector.transform, viewMode.transform,
                screenEffects.transform, mainMenu.transform, cursorSetter.transform
            });

            Add<DataManager>("DataManager").Set("enemyManifest", data.enemyManifest);
            // The saved language, brightness and the UI's current selection.
            Add<LanguageManager>("LanguageManager").Set("_language", data.language);
            Add<BrightnessManager>("BrightnessManager").Set("globalVolume", globalVolume).Set("_brightness", data.brightness);
            Add<EventSystem>("EventSystem");
            var stateMachine = Add<GameStateMachine>("GameStateMachine");
            var levelManager = Add<LevelManager>("LevelManager");
            var startArea = Add<StartAreaManager>("StartAreaManager")
                .Set("armoryRoomPrefab", ArmoryRoom().gameObject)
                .Set("mapPrefab", StartArea(data).gameObject);
            Add<SoundManager>("SoundManager").Set("soundCollection", GameData.New<SoundCollection>()).gameObject.AddComponent<AudioSource>();
            // The music: one blank track for the main menu, the start area and the runs.
            var music = Add<MusicManager>("MusicManager").Set("musics", new List<AudioClip>());
            AddTo<BackgroundMusicMaster>(music.gameObject)
                .Set("mainMenuBGM", Asset<AudioBundle>(bundle => bundle.audioClips.Add(new AudioClip { name = "Main Menu Music" })))
                .Set("startAreaBGM", Asset<AudioBundle>(bundle => bundle.audioClips.Add(new AudioClip { name = "Start Area Music" })))
                .Set("gameplayBGM", Asset<MusicClipBundle>(bundle => bundle.clips.Add(new MusicClip { clip = new AudioClip { name = "Run Music" } })));
            Add<ImpactManager>("ImpactManager");
            var spawner = Add<AutoSpawnManager>("AutoSpawnManager")
                .Set("indiPrefabs", GameData.Prefab("Spawn Indicator"))
                .Set("vfxEliteEnemyPrefab", GameData.Prefab("Elite VFX"));
            Add<MapGenerator>("MapGenerator");
            Add<LightEffectManager>("LightEffectManager").Set("_lightEffectConfigurations", new List<LightEffectManager.LightEffectConfiguration>
            {
                new LightEffectManager.LightEffectConfiguration { cycleDuration = 1f, intensityCurve = new AnimationCurve() }
            });
            Add<BreakableDropRuleProcessor>("BreakableDropRuleProcessor").Set("rules", data.dropRule);
            Add<PlayerDamageNumber>("PlayerDamageNumber");
            Add<BreakablePropManager>("BreakablePropManager")
                .Set("chestDustPrefab", GameData.Prefab("Chest Dust"))
                .Set("breakChestPieceDustPrefab", GameData.Prefab("Chest Piece Dust"));
            Add<ChestSpawner>("ChestSpawner");
            Add<SpawnPropManager>("SpawnPropManager").Set("_data", GameData.New<SpawnPropData>());
            Add<TrapManager>("TrapManager").Set("trapManifest", data.trapManifest);
            Add<DOTweenECSCleaner>("DOTweenECSCleaner");
            Add<BonusPowerUpRuntimeManager>("BonusPowerUpRuntimeManager");
            Add<EntityPropProvider>("EntityPropProvider").Set("entityPropManifest", data.entityPropManifest);
            Add<UIGetInputRewired>("UIGetInputRewired");
            Add<ControllerMapManager>("ControllerMapManager");
            Add<CursorManager>("CursorManager");
            Add<InventoryDragDropManager3D>("InventoryDragDropManager");
            var itemRollService = Add<ItemRollService>("ItemRollService")
                .Set("inventoryItemManifest", data.itemManifest)
                .Set("tagManifest", data.tagManifest)
                .Set("gameConfig", data.gameConfig);

            // The 3D inventory: the chest, the character's grid, the shop and the waiting slots.
            var chest = Add<DynamicChestController>("Chest");
            chest.Set("boardLayerTransform", GameData.Mesh("Board", chest).transform)
                .Set("chestTransform", GameData.Mesh("Chest Body", chest).transform)
                .Set("lidTransform", GameData.Mesh("Lid", chest).transform);
            // Its cells are one unit wide; a cell opened by a level-up plays the unlock effect, and
            // the expansion (off) would grow the board.
            var grid = Add<SuperInventoryGrid>("Character Inventory Grid")
                .Set("growMode", InventoryGrowMode.GrowFromMask)
                .Set("inventoryType", InventoryGridType.PlayerInventory)
                .Set("cellSize", 1f);
            var cell = Prefab<GridSlotView3D>("Cell");
            cell.Set("backgroundTransform", GameData.Mesh("Background", cell).transform);
            var placedItem = Prefab<GridPlacedItem>("Placed Item").Set("mode", GridPlacedItemMode.ThreeD);
            var unlockFx = EngineLoop.Prefab("Unlock FX");
            AddTo<MMF_Player>(unlockFx);
            var gridBackground = new GameObject("Grid Background").transform;
            grid.Set("cell3dPrefab", cell.gameObject)
                .Set("placedItemPrefab", placedItem)
                .Set("backgroundContainerTransform", gridBackground)
                .Set("itemContainerTransform", new GameObject("Items").transform)
                .Set("uiContainerTransform", new GameObject("UI").transform)
                .Set("colorScheme", data.tierColors)
                .Set("unlockFxPrefab", unlockFx)
                .Set("expansionBehavior", AddTo<InventoryExpansionBehavior>(grid.gameObject)
                    .Set("inventoryGrid", grid)
                    .Set("chestController", chest));
            var highlighter = Add<InventoryHighlighter>("Inventory Highlighter")
                .Set("targetInventory", grid)
                .Set("highlightPrefab", GameData.Mesh("Highlight", null, true))
                .Set("highlightCellPrefab", GameData.Mesh("Highlight Cell", null, true))
                .Set("renderMaterial", GameData.Material()).Set("renderMesh", new Mesh());
            var ghosting = Add<PlacementGhosting>("Placement Ghosting")
                .Set("targetInventory", grid)
                .Set("ghostingPrefab", GameData.Prefab("Ghost"));
            grid.Set("inventoryHighlighter", highlighter).Set("placementGhosting", ghosting);
            // The shop's five offer spots in three groups (placed by the resolution's layout).
            var shopPositions = Add<ShopItem3DPosition>("Shop Item 3D Position");
            var groups = new List<PositionShop3DData>();
            var spots = new List<PositionShop3DData>();
            for (int i = 0; i < 5; i++)
            {
                if (i < 3)
                {
                    groups.Add(new PositionShop3DData { transform = Add<Transform>("Group " + i, shopPositions) });
                }
                spots.Add(new PositionShop3DData { transform = Add<Transform>("Spot " + i, groups[i / 2].transform) });
            }
            shopPositions.Set("lightObject", Add<Light>("Spot Light").gameObject)
                .Set("_dynamicChestController", chest)
                .Set("_groupContainerSpawnPosition", groups)
                .Set("_listSpawnItem3DPosition", spots);
            // The waiting slots show their items on cells like the board's.
            Add<InventoryTemporaryPosition>("Inventory Temporary Position")
                .Set("backgroundContainerTransform", gridBackground)
                .Set("_dynamicChestController", chest)
                .Set("_temporaryPositionPrefab", GameData.Prefab("Temporary Position"))
                .Set("placedItemPrefab", placedItem.gameObject)
                .Set("cell3dPrefab", cell.gameObject)
                .Set("_itemPrefab", TemporaryItemPrefab(data));
            Add<InventoryTemporaryMovement>("Inventory Temporary Movement");

            // The armory's 3D shop grid: three by two cells of one unit.
            var armoryCell = Prefab<ArmoryGridSlotView>("Armory Cell");
            armoryCell.Set("backgroundTransform", GameData.Mesh("Background", armoryCell).transform);
            var armoryGrid = Add<ArmoryShopGrid>("Armory Shop Grid")
                .Set("gridWidth", 3).Set("gridHeight", 2).Set("cellSize", 1f)
                .Set("cellPrefab", armoryCell.gameObject)
                .Set("placedItemPrefab", Prefab<ArmoryPlaceItem>("Armory Item").Set("mode", GridPlacedItemMode.ThreeD))
                .Set("backgroundContainerTransform", new GameObject("Armory Cells").transform)
                .Set("itemContainerTransform", new GameObject("Armory Items").transform);
            var armoryHighlighter = Add<ArmoryShopHighlighter>("Armory Shop Highlighter")
                .Set("targetInventory", armoryGrid)
                .Set("highlightPrefab", GameData.Mesh("Armory Highlight", null, true))
                .Set("highlightCellPrefab", GameData.Mesh("Armory Highlight Cell", null, true))
                .Set("renderMaterial", GameData.Material());
            armoryGrid.Set("armoryShopHighlighter", armoryHighlighter);

            // The UI: the inventory screen with its parts, the tooltip, the armory, victory, settings and the HUD.
            var canvas = Add<Canvas>("Canvas");
            var inventoryScreen = Add<UIInventoryManagementScreen>("UI Inventory Management Screen", canvas);
            AddTo<CanvasGroup>(inventoryScreen.gameObject);
            var itemInfo = ItemInfo<UIItemInfo>(canvas, data);
            // The hero's stats: a row of name and value per stat, white, flashing red on a change.
            var statRow = Prefab<StatValue>("Stat Value");
            statRow.Set("textName", Add<TextMeshProUGUI>("Name", AddTo<RectTransform>(statRow.gameObject)))
                .Set("textValue", Add<TextMeshProUGUI>("Value", statRow));
            var statPanel = StatPanel<UIStatPanel>("Stat Panel", inventoryScreen, statRow, data);
            var statDescription = statPanel.GetComponent<UIDescriptionStatManager>();
            var movement = Add<InventoryMovement>("Inventory Movement")
                .Set("uIInventoryManagementScreen", inventoryScreen)
                .Set("inventoryGrid", grid)
                .Set("_descriptionStatManager", statDescription);
            inventoryScreen
                .Set("itemRollService", itemRollService)
                .Set("characterInventoryGrid", grid)
                .Set("shopPresenter", Add<UIShopPresenter>("Shop Presenter", inventoryScreen).Set("item3DPrefab", ShopItemPrefab(data)))
                .Set("inventoryItemManifest", data.itemManifest)
                .Set("btnNextLevel", AddTo<CustomHighlight>(Add<Button>("Next Level Button", inventoryScreen).gameObject).GetComponent<Button>())
                .Set("btnRoll", UberButton("Roll Button", inventoryScreen))
                .Set("btnExpandInventory", Add<Button>("Expand Inventory Button", inventoryScreen))
                .Set("uiItemInfo", itemInfo)
                .Set("txtGold", Add<TextMeshProUGUI>("Gold", inventoryScreen))
                .Set("txtRollButton", Add<TextMeshProUGUI>("Roll Cost", inventoryScreen))
                .Set("txtDiff", Add<TextMeshProUGUI>("Difficulty", inventoryScreen))
                .Set("characterClassPreviewInfo", ClassPreview(inventoryScreen))
                .Set("promptContainer", Add<RectTransform>("Prompts", inventoryScreen))
                .Set("uiLevelupController", Add<InventoryLevelUpController>("Level Up", inventoryScreen)
                    .Set("buttonPrefab", LevelUpButtonPrefab())
                    .Set("btnReroll", UberButton("Reroll Button", inventoryScreen))
                    .Set("feedbackBeginLevelUp", Add<MMF_Player>("Begin Level Up Feedback", inventoryScreen))
                    .Set("feedbackFinishLevelUp", Add<MMF_Player>("Finish Level Up Feedback", inventoryScreen))
                    .Set("EventLanguageChange", data.languageChanged))
                .Set("inventoryCombiner", Add<InventoryCombiner>("Combiner", inventoryScreen))
                .Set("uiStatPanel", statPanel)
                .Set("inventoryMovement", movement)
                .Set("transitionController", Add<UITransitionController>("Transition", inventoryScreen)
                    .Set("targetGraphic", Add<Image>("Transition Image", inventoryScreen).Set("m_Material", GameData.Material())))
                .Set("feedbackLevelUpActivate", Add<MMFeedbacks>("Level Up Activate Feedback", inventoryScreen))
                .Set("feedbackLevelUpDeactivate", Add<MMFeedbacks>("Level Up Deactivate Feedback", inventoryScreen))
                .Set("_resolutionData", data.resolutionData)
                .Set("EventLanguageChange", data.languageChanged);
            var armoryScreen = Add<UIArmoryRoomManagementScreen>("UI Armory Room Management Screen", canvas)
                .Set("inventoryItemManifest", data.itemManifest)
                .Set("armoryShopGrid", armoryGrid)
                .Set("lockMaterial", GameData.Material())
                .Set("showItemLockedButton", Add<Button>("Show Locked Button", canvas))
                .Set("showItemUnlockedButton", Add<Button>("Show Unlocked Button", canvas))
                .Set("buttonBack", Add<Button>("Back Button", canvas));
            Armory(armoryScreen, canvas);
            ArmoryPad(armoryScreen, armoryGrid);
            var levelVictory = Add<UILevelVictory>("UI Level Victory", canvas);
            var victory = Add<DOTweenAnimation>("Victory", levelVictory);
            levelVictory.Set("tfVictory", victory.transform).Set("tweenAppearAnimation", victory);
            var settings = Settings(canvas, data);
            Hud(canvas, data);
            // A boss's health bar shows over the UI.
            spawner.Set("bossHealthBarPrefab", BossHealthBarPrefab()).Set("canvasOverlayTransform", canvas.transform);

            // The hero's stats, inventory and damage tracking.
            var characterManager = Add<CharacterManager>("CharacterManager")
                .Set("characterDataManifest", data.characterManifest)
                .Set("inventoryItemManifest", data.itemManifest)
                .Set("tagManifest", data.tagManifest)
                .Set("passiveDataManifest", data.passiveManifest)
                .Set("statScalingConfig", data.statScaling)
                .Set("experienceTable", data.experienceTable)
                .Set("inventoryGrid", grid)
                .Set("_aimingMode", data.aimingMode)
                .Set("_cameraShake", data.cameraShake);
            characterManager.Set("feedbackHitEnemy", Add<MMFeedbacks>("Hit Enemy Feedback", characterManager))
                .Set("feedbackHeavyHitEnemy", Add<MMFeedbacks>("Heavy Hit Enemy Feedback", characterManager));
            // The Skill button's dash.
            var dash = Add<DashAction>("Dash Action", characterManager).Set("cooldown", 1f);
            characterManager.Set("characterActions", new List<CharacterActionDefinition>
            {
                new CharacterActionDefinition { actionID = CharacterActionID.DASH, action = dash }
            });
            AddTo<DPSTracker>(characterManager.gameObject).Set("itemManifest", data.itemManifest);
            AddTo<LifeStealTracker>(characterManager.gameObject);
            CharacterSelectScene(data);

            var game = Add<TAGameManager>("TAGameManager")
                .Set("selectedDifficulty", data.difficulty)
                .Set("defaultHeroData", data.character)
                .Set("characterManager", characterManager)
                .Set("levelManager", levelManager)
                .Set("startAreaManager", startArea)
                .Set("mainMenuManager", mainMenu)
                .Set("uiInventoryManagement", inventoryScreen)
                .Set("gameStateMachine", stateMachine)
                .Set("uiLevelVictory", levelVictory)
                .Set("_trackingCamera", trackingCamera)
                .Set("uiSettings", settings)
                .Set("autoInitializationList", new List<Transform> { itemRollService.transform })
                .Set("_gameConfig", data.gameConfig)
                .Set("sceneReadyVariable", data.sceneReady)
                .Set("i2Loader", GameData.Prefab("I2 Loader"))
                .Set("_damageNumberScale", data.damageNumberScale)
                .Set("levelDataManifest", data.levelManifest)
                .Set("enemyManifest", data.enemyManifest);
            // The pause, game-over and victory screens, whose buttons call the game manager; the revive effect.
            RunEnd(canvas, data, statRow, globalVolume, levelVictory, placedItem, game, characterManager);

            // The camera angles the settings offer, on the run's camera.
            Add<CameraProfileManager>("CameraProfileManager")
                .Set("profiles", data.cameraAngles)
                .Set("targetCamera", trackingCamera)
                .Set("defaultCameraAngle", data.cameraAngles[0]);

            // The completed-achievement pop-up, which finds the collector above.
            Add<CompletedAchievementManager>("CompletedAchievementManager")
                .Set("completedAchievementPrefab", AchievementPopupPrefab())
                .Set("_rootTransform", Add<RectTransform>("Achievement Root", canvas));
            Floors(data, canvas);
        }

        /// <summary>
        /// The item tooltip: its lines, the item's shape and tier, its description and custom
        /// parts, and the context menu with its button prefab (a highlight, background, icon and
        /// localised label).
        /// </summary>
        private static T ItemInfo<T>(Component canvas, GameData data, string name = "UI Item Info") where T : UIItemInfo
        {
            var info = Add<T>(name, Add<RectTransform>("Tooltip", canvas));
            var bonusPanel = Add<UIInforBounsPanel>("Bonus Panel", info);
            bonusPanel.Set("canvasGroup", AddTo<CanvasGroup>(bonusPanel.gameObject));
            var content = Add<RectTransform>("Content", info);
            AddTo<VerticalLayoutGroup>(content.gameObject);
            AddTo<LayoutElement>(content.gameObject).minWidth = 300f;
            var menu = Add<UIContextMenu>("Context Menu", info);
            var button = EngineLoop.Prefab("Context Button");
            AddTo<RectTransform>(button);
            AddTo<UIButtonContextMenu>(button).Set("btnClick", AddTo<Button>(button));
            AddTo<CustomHighlight>(button);
            Add<Image>("Background", button.transform);
            Add<Image>("Icon", button.transform);
            AddTo<Localize>(Add<TextMeshProUGUI>("Label", button.transform).gameObject);
            menu.Set("buttonPrefab", button.GetComponent<UIButtonContextMenu>()).Set("contextTransform", menu.GetComponent<RectTransform>());
            var image = Add<VerticalLayoutGroup>("Image", info);
            var shape = Add<UIItemShapeGrid>("Shape", image);
            shape.Set("imgItemIcon", Add<Image>("Icon", shape));
            return info.Set("contentTransform", content)
                .Set("rectInforBonusPanel", AddTo<RectTransform>(bonusPanel.gameObject))
                .Set("canvasGroup", AddTo<CanvasGroup>(info.gameObject))
                .Set("contextMenu", menu)
                .Set("verticalLayoutImageItem", image)
                .Set("itemShapeGridTransform", shape.GetComponent<RectTransform>())
                .Set("itemShapeGrid", shape)
                .Set("txtItemTier", Add<TextMeshProUGUI>("Tier", image))
                .Set("colorScheme", data.tierColors)
                .Set("descriptionItem", Add<RectTransform>("Description", info))
                .Set("customTooltip", Add<RectTransform>("Custom", info))
                .Set("div", Add<RectTransform>("Div", info).gameObject);
        }

        /// <summary>
        /// A shop offer on its spot: its model container, hover effect in its tier's colour, price label
        /// and 3D buy button.
        /// </summary>
        private static UIShopItem3D ShopItemPrefab(GameData data)
        {
            var offer = Prefab<UIShopItem3D>("Shop Item");
            offer.Set("itemContainer", Add<Transform>("Container", offer))
                .Set("vfxPrefab", Prefab<ParticleSystem>("Offer VFX").gameObject).Set("colorScheme", data.tierColors)
                .Set("animationItemDynamic", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
            var price = Add<TextMeshPro>("Price", offer);
            return offer.Set("textItemPrice", price).Set("buyButton", Add<ButtonBuy>("Buy", offer).Set("textPrice", price));
        }

        /// <summary>
        /// An item waiting in a spare slot: its model container, hover effect in its tier's colour and float.
        /// </summary>
        private static UIInventoryTemporaryItem TemporaryItemPrefab(GameData data)
        {
            var item = Prefab<UIInventoryTemporaryItem>("Temporary Item");
            return item.Set("itemContainer", Add<Transform>("Container", item))
                .Set("vfxPrefab", Prefab<ParticleSystem>("Temporary VFX").gameObject).Set("colorScheme", data.tierColors)
                .Set("animationItemDynamic", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
        }

        /// <summary>
        /// A level-up's button on a locked cell at the board's edge: a blank mesh as its origin and icon.
        /// </summary>
        private static LevelUpButtonController LevelUpButtonPrefab()
        {
            var button = EngineLoop.Prefab("Expansion Button");
            var origin = Add<MeshRenderer>("Origin", button.transform).transform;
            return AddTo<LevelUpButtonController>(button).Set("originTransform", origin).Set("iconTransform", origin);
        }

        /// <summary>
        /// The armory screen's parts: the unlock button with its two prices, the tooltip (under the
        /// screen, which hides it as it closes) with its requirement panel, the pages, the
        /// locked/unlocked lists, the unlocked count, the item's preview and its flight into the chest.
        /// </summary>
        private static void Armory(UIArmoryRoomManagementScreen screen, Component canvas)
        {
            var round = Add<ArmoryItemRoundButton>("Unlock Button", screen);
            round.Set("button", Add<Button>("Button", screen))
                .Set("metaCurrency1", Add<TextMeshProUGUI>("Amount", Add<Image>("Currency 1", round)))
                .Set("metaCurrency2", Add<TextMeshProUGUI>("Amount", Add<Image>("Currency 2", round)));
            var info = Add<UIArmoryItemInfo>("UI Armory Item Info", Add<RectTransform>("Armory Tooltip", screen));
            var bonus = Add<UIInforBounsPanel>("Bonus Panel", info);
            bonus.Set("canvasGroup", AddTo<CanvasGroup>(bonus.gameObject));
            info.Set("contentTransform", Add<RectTransform>("Content", info))
                .Set("rectInforBonusPanel", bonus.GetComponent<RectTransform>())
                .Set("canvasGroup", AddTo<CanvasGroup>(info.gameObject))
                .Set("descriptionItem", Add<RectTransform>("Description", info))
                .Set("div", Add<RectTransform>("Div", info).gameObject)
                .Set("customTooltip", Add<RectTransform>("Custom", info))
                .Set("requirementUnlock", Add<RectTransform>("Requirement", info))
                .Set("requirementUnlockDiv", Add<RectTransform>("Requirement Div", info).gameObject);
            // Hidden until an item is pointed at: the screen hides it as it opens, before its Start.
            info.GetComponent<CanvasGroup>().interactable = false;
            var page = Add<UIPage>("Page", screen);
            page.Set("btnLeft", Add<Button>("Left", page)).Set("btnRight", Add<Button>("Right", page))
                .Set("maxNumberPage", Add<TextMeshProUGUI>("Pages", page)).Set("currentNumberPage", Add<TextMeshProUGUI>("Current", page));
            screen.Set("armoryItemRoundButton", round)
                .Set("uiArmoryItemInfo", info)
                .Set("_page", page)
                .Set("_changeTypeItemList", Add<UIChangeTypeItemList>("Item Lists", screen))
                .Set("currentNumberItemUnlocked", Add<TextMeshProUGUI>("Unlocked Count", screen))
                .Set("vfxTrailItemMoveToChestPrefab", Prefab<TrailsFX.TrailEffect>("Item Trail"))
                .Set("armoryPreviewItem", new ArmoryPreviewItemData
                {
                    speedItemDynamic = 1f, animationScale = 0.1f, animationItemDynamic = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f))
                })
                .Set("durationShakeChest", 0.2f).Set("durationJump", 0.2f).Set("durationOpenChest", 0.3f)
                .Set("durationCloseChest", 0.3f).Set("durationMoveItemToChest", 0.3f);
        }

        /// <summary>
        /// The start area's map: the character select and the stations.
        /// </summary>
        private static Transform StartArea(GameData data)
        {
            var area = Prefab<Transform>("Start Area");
            Stations(area, CharacterSelect(area, data));
            return area;
        }

        /// <summary>
        /// The armory room: its table with the shop's view, the chest, the table's prompt and back
        /// button, and the gate out.
        /// </summary>
        private static ViewArmoryController ArmoryRoom()
        {
            var room = Prefab<ViewArmoryController>("Armory Room");
            var prompt = Add<UITextArmoryRoomV2>("Table Prompt", Add<Canvas>("Room Canvas", room));
            prompt.Set("currentCanvasGroup", AddTo<CanvasGroup>(prompt.gameObject)).Set("text", Add<TextMeshProUGUI>("Text", prompt)).Set("currentIcon", Add<Image>("Icon", prompt));
            room.Set("shopItemPosition", Add<Transform>("Shop Item Position", room))
                .Set("chest", GameData.Mesh("Chest", room))
                .Set("chestVFX", Add<Transform>("Chest VFX", room).gameObject)
                .Set("viewArmoryV2", prompt)
                .Set("meshFilter", GameData.Mesh("Table", room).GetComponent<MeshFilter>())
                .Set("btnBack", Add<Button>("Back", prompt))
                .Set("follower", Add<Transform>("Follower", room))
                .Set("targetFollower", Add<Transform>("Table View", room))
                .Set("startCamPos", Add<Transform>("Camera Start", room))
                .Set("heroPos", Add<Transform>("Hero At Table", room));
            Gate("Armory Exit Gate", room, false);
            ArmoryRoomStations(room);
            return room;
        }

        /// <summary>
        /// A gate of the armory room, into it or out of it, with its prompt.
        /// </summary>
        private static void Gate(string name, Component parent, bool into)
        {
            var gate = Add<ArmoryRoomController>(name, parent);
            var prompt = Add<UITextArmoryRoom>("Gate Prompt", Add<Canvas>("Gate Canvas", gate));
            prompt.Set("currentCanvasGroup", AddTo<CanvasGroup>(prompt.gameObject)).Set("text", Add<TextMeshProUGUI>("Text", prompt)).Set("currentIcon", Add<Image>("Icon", prompt));
            gate.Set("entranceArmoryRoom", prompt).Set("meshFilter", GameData.Mesh("Frame", gate).GetComponent<MeshFilter>()).Set("controlEnterRoom", into);
        }

        /// <summary>
        /// The HUD: the difficulty, the meta currencies, and the run's stats panel (health, shield
        /// and experience bars, the DPS readout the settings show or hide, the control mode).
        /// </summary>
        private static void Hud(Component canvas, GameData data)
        {
            var hud = Add<UIHUD>("HUD", canvas);
            var difficulty = Add<HUDUIDifficulty>("Difficulty", hud);
            difficulty.Set("canvasGroup", AddTo<CanvasGroup>(difficulty.gameObject))
                .Set("imageIcon", Add<Image>("Icon", difficulty)).Set("textDiff", Add<TextMeshProUGUI>("Text", difficulty));
            var currencies = Add<UIMetaCurrency>("Meta Currency", hud);
            currencies.Set("canvasGroup", AddTo<CanvasGroup>(currencies.gameObject))
                .Set("txtMetaCurrency1", Add<TextMeshProUGUI>("Material 1", currencies))
                .Set("txtMetaCurrency2", Add<TextMeshProUGUI>("Material 2", currencies));
            hud.Set("canvasGroup", AddTo<CanvasGroup>(hud.gameObject)).Set("difficulty", difficulty).Set("metaCurrency", currencies);
            var stats = Add<UIDisplayStats>("Stats", hud);
            var shielded = Add<RectTransform>("Health With Shield", stats);
            stats.Set("canvasGroup", AddTo<CanvasGroup>(stats.gameObject))
                .Set("healthBar", Add<MMProgressBar>("Health", stats))
                .Set("healthWithShieldBar", new HealthWithShieldBar
                {
                    parent = shielded.gameObject,
                    healthBar = Add<MMProgressBar>("Health", shielded),
                    shieldBar = Add<MMProgressBar>("Shield", shielded),
                    txtHealth = Add<TextMeshProUGUI>("Health Value", shielded),
                    txtShield = Add<TextMeshProUGUI>("Shield Value", shielded)
                })
                .Set("experienceBar", Add<MMProgressBar>("Experience", stats))
                .Set("txtHealthValue", Add<TextMeshProUGUI>("Health Value", stats))
                .Set("txtDps", Add<TextMeshProUGUI>("DPS", stats))
                .Set("txtDebugControlMode", Add<TextMeshProUGUI>("Control Mode", stats))
                .Set("_showDPS", data.showDPS);
        }

        /// <summary>
        /// A boss's health bar: a slider with its label.
        /// </summary>
        private static GameObject BossHealthBarPrefab()
        {
            var bar = EngineLoop.Prefab("Boss Health Bar");
            var slider = Add<Slider>("Slider", AddTo<RectTransform>(bar));
            Add<TextMeshProUGUI>("Label", slider).text = "Boss";
            return bar;
        }

        /// <summary>
        /// The completed-achievement pop-up: the quest's icon, name and description, and the
        /// unlocked reward's text.
        /// </summary>
        private static UICompletedAchievement AchievementPopupPrefab()
        {
            var go = EngineLoop.Prefab("Completed Achievement");
            var container = AddTo<RectTransform>(go);
            var popup = AddTo<UICompletedAchievement>(go);
            popup.Set("_canvasGroup", AddTo<CanvasGroup>(go))
                .Set("icon", AddTo<Image>(go))
                .Set("container", container)
                .Set("nameQuest", Add<TextMeshProUGUI>("Name", popup))
                .Set("description", Add<TextMeshProUGUI>("Description", popup));
            var unlocked = Add<TextMeshProUGUI>("Unlocked", popup);
            return popup.Set("textUnlockObject", unlocked).Set("unlockObject", unlocked.gameObject);
        }

        /// <summary>
        /// The main menu's composition prefab, a canvas: the menu screen with its Start, Options and
        /// Exit buttons (each labelled) and its credits button, each with its saved onClick call, and the credits panel.
        /// </summary>
        private static GameObject MainMenu()
        {
            var menu = EngineLoop.Prefab("Main Menu");
            AddTo<Canvas>(menu);
            var credits = Credits(menu);
            var screen = Add<UIMainMenuScreen>("Main Menu Screen", menu.transform);
            var buttons = new GameObject("Buttons").transform;
            buttons.SetParent(screen.transform, false);
            var actions = new (UIMainScreenButtonType, UnityEngine.Events.UnityAction)[]
            {
                (UIMainScreenButtonType.Start, screen.StartGame), (UIMainScreenButtonType.Options, screen.OptionsGame), (UIMainScreenButtonType.Exit, screen.ExitGame)
            };
            foreach (var (type, action) in actions)
            {
                var button = Add<UIMainScreenButton>(type.ToString(), buttons);
                AddTo<Button>(button.gameObject).onClick.AddPersistentListener(action);
                Add<TextMeshProUGUI>("Label", button).text = type.ToString();
                // The arrow's tween is on the arrow, which the button finds while the arrow is hidden.
                var arrow = Add<DOTweenAnimation>("Arrow", button).gameObject;
                button.Set("buttonType", type).Set("feedbacks", ScaleFeedbacks(button))
                    .Set("hover", Add<RectTransform>("Hover", button)).Set("arrow", arrow);
            }
            var creditsButton = Add<Button>("Credits Button", screen);
            creditsButton.onClick.AddObjectPersistentListener(credits.OpenCreditPanel, AddTo<MMFeedbacks>(creditsButton.gameObject));
            screen.Set("txtVersion", Add<TextMeshProUGUI>("Version", screen))
                .Set("groupButton", buttons)
                .Set("_uiCredits", credits);
            AddTo<UIMainMenuScreenMovement>(screen.gameObject).Set("groupButton", buttons).Set("_uiCredits", credits);
            return menu;
        }

        /// <summary>
        /// The credits: a scroll view of the list, built from a manifest of one role with one
        /// member, with its heading and member templates (no translators, so no localised name).
        /// </summary>
        private static UICredits Credits(GameObject menu)
        {
            var credits = Add<UICredits>("Credits", menu.transform);
            var panel = Add<ScrollRect>("Credits Panel", AddTo<RectTransform>(credits.gameObject));
            var list = Add<RectTransform>("Members", panel);
            panel.Set("m_Content", list).Set("m_VerticalScrollbar", Add<Scrollbar>("Scrollbar", panel));
            var members = Prefab<UICreditsMembers>("Credits Members");
            members.Set("root", Add<RectTransform>("Names", members)).Set("nameMemberPrefab", Prefab<TextMeshProUGUI>("Credits Name"));
            return credits.Set("_creditPanel", panel.gameObject)
                .Set("_canvasGroup", AddTo<CanvasGroup>(credits.gameObject))
                .Set("_containerMemberCredits", list)
                .Set("_canvasGroupMemberCredits", AddTo<CanvasGroup>(list.gameObject))
                .Set("_manifest", Asset<CreditsManifest>(manifest => manifest.list.Add(
                    new DetailsTypeCredits { typeCredits = TypeCredits.Programming, nameMembers = new List<string> { "NORDEVEX" } })))
                .Set("nameTypeCreditsPrefab", Prefab<TextMeshProUGUI>("Credits Heading"))
                .Set("creditsMembersPrefab", members)
                .Set("_scrollRect", panel);
        }

        /// <summary>
        /// The settings screen, closed: its back button, and for each tab a header button and a
        /// panel of rows named after the tab. Graphics: quality, screen mode, resolution, frame rate
        /// cap with its limit (or else vertical sync), brightness; audio: music and sound volumes;
        /// gameplay: language, camera angle, camera shake, damage numbers and their scale, DPS,
        /// aiming mode.
        /// </summary>
        private static UISettings Settings(Component canvas, GameData data)
        {
            var settings = Add<UISettings>("UI Settings", canvas);
            var back = Add<UISettingsHoverButtonBack>("Back Button", settings);
            back.Set("hover", Add<RectTransform>("Hover", back).gameObject).Set("_feedbacks", ScaleFeedbacks(back));
            settings.Set("btnBack", AddTo<Button>(back.gameObject));
            var panel = Add<RectTransform>("Panel Main", settings);
            var tabs = new List<UISettingsScreenTab>();
            foreach (UISettingScreenTabID id in System.Enum.GetValues(typeof(UISettingScreenTabID)))
            {
                var viewport = Add<ScrollRect>(id.ToString(), panel);
                var content = Add<RectTransform>("Content", viewport);
                viewport.Set("m_Content", content).gameObject.SetActive(false);
                var tab = Add<UISettingsScreenTab>(id + " Tab", settings);
                AddTo<Button>(tab.gameObject).onClick.AddPersistentListener(tab.SwitchTab);
                tabs.Add(tab.Set("tabID", id).Set("viewport", viewport.gameObject)
                    .Set("text", Add<TextMeshProUGUI>("Label", tab).Set("m_text", id.ToString()))
                    .Set("image", AddTo<Image>(tab.gameObject))
                    .Set("_customHighlight", AddTo<CustomHighlight>(tab.gameObject))
                    .Set("_uiItemSfx", AddTo<UIItemSFX>(tab.gameObject))
                    .Set("contentRectTransform", content)
                    .Set("_scrollRect", viewport));
            }
            var graphics = tabs[(int)UISettingScreenTabID.GRAPHICS];
            DropdownRow<UISettingsGraphics>("Quality", graphics);
            DropdownRow<UISettingsScreenMode>("Screen Mode", graphics);
            DropdownRow<UISettingsResolution>("Resolution", graphics);
            // The cap shows its limit in place of vertical sync while it is on; both sit below it, so
            // the cap's row keeps its place in the tab as they swap.
            var frameRateCap = ToggleRow<UISettingsFrameRateCap>("Frame Rate Cap", graphics, "toglle");
            // The limit in whole frames per second, within the range the saved cap keeps.
            var limit = SliderRow<UISettingsLimitFPS>("Limit FPS", graphics, "valueFPS", 20f, 120f, true);
            var vsync = ToggleRow<UISettingsVSync>("VSync", graphics, "toglle");
            frameRateCap.Set("vSync", vsync).Set("limitFPS", limit);
            SliderRow<UISettingsBrightness>("Brightness", graphics).Set("_brightness", data.brightness);
            var audio = tabs[(int)UISettingScreenTabID.AUDIO];
            SliderRow<UISettingsMusic>("Music", audio);
            SliderRow<UISettingsSound>("Sound", audio);
            var gameplay = tabs[(int)UISettingScreenTabID.GAMEPLAY];
            DropdownRow<UISettingsLanguage>("Language", gameplay).Set("_language", data.language).Set("OnLanguageChange", data.languageChanged);
            DropdownRow<UISettingsCameraAngle>("Camera Angle", gameplay);
            ToggleRow<UISettingCameraShake>("Camera Shake", gameplay, "toggle").Set("_onShakeCamera", data.cameraShake);
            ToggleRow<UISettingsShowDamageNumber>("Damage Numbers", gameplay, "toglle");
            SliderRow<UISettingsDamageNumberScale>("Damage Number Scale", gameplay).Set("_damageNumberScale", data.damageNumberScale);
            ToggleRow<UISettingShowDPS>("DPS", gameplay, "toggle").Set("_onShowDPS", data.showDPS);
            DropdownRow<UISettingsAimingMode>("Aiming Mode", gameplay).Set("_aimingMode", data.aimingMode).Set("OnLanguageChange", data.languageChanged);
            AddTo<UISettingsController>(settings.gameObject)
                .Set("tabs", tabs)
                .Set("panelMain", panel.gameObject)
                .Set("_scrollBarController", Add<UIScrollBarController>("Scroll Bar", settings));
            settings.gameObject.SetActive(false);
            return settings;
        }

        /// <summary>
        /// A settings row in the tab's panel: its highlight and labelled name, and the component T that
        /// steers its value.
        /// </summary>
        private static T Row<T>(string name, UISettingsScreenTab tab) where T : Component
        {
            var row = Add<UISettingScreenSelectable>(name, tab.ContentRectTransform);
            var label = Add<TextMeshProUGUI>("Name", row);
            label.text = name;
            row.Set("imageSelected", Add<Image>("Selected", row)).Set("name", label);
            return AddTo<T>(row.gameObject);
        }

        /// <summary>
        /// A row whose value is a toggle (set in its field named field), showing an On or Off label.
        /// </summary>
        private static T ToggleRow<T>(string name, UISettingsScreenTab tab, string field) where T : Component
        {
            var row = Row<T>(name, tab);
            var toggle = Add<Toggle>("Toggle", row);
            AddTo<UISettingsToggleOnOff>(toggle.gameObject)
                .Set("textOn", Add<TextMeshProUGUI>("On", toggle).Set("m_text", "On").gameObject)
                .Set("textOff", Add<TextMeshProUGUI>("Off", toggle).Set("m_text", "Off").gameObject);
            return row.Set(field, toggle);
        }

        /// <summary>
        /// A row whose value is a slider from min to max (a percent by default; whole numbers if
        /// whole), with the text that shows the value (set in its field named text).
        /// </summary>
        private static T SliderRow<T>(string name, UISettingsScreenTab tab, string text = "percentage", float min = 0f, float max = 100f, bool whole = false) where T : Component
        {
            var row = Row<T>(name, tab);
            return row.Set("slider", Add<Slider>("Slider", row).Set("m_MinValue", min).Set("m_MaxValue", max).Set("m_WholeNumbers", whole))
                .Set(text, Add<TextMeshProUGUI>("Value", row));
        }

        /// <summary>
        /// A row whose value is chosen in a dropdown or stepped by its left and right buttons. The
        /// dropdown shows the choice in its localised caption and opens its list from its template:
        /// a scroll view (which voices and steers the gamepad's moves in the open list) with a
        /// viewport of five items, each item a toggle with its label.
        /// </summary>
        private static T DropdownRow<T>(string name, UISettingsScreenTab tab) where T : Component
        {
            var row = Row<T>(name, tab);
            var dropdown = Add<UISettingsDropdown>("Dropdown", row);
            var caption = Add<TextMeshProUGUI>("Label", dropdown);
            AddTo<Localize>(caption.gameObject);
            var template = Add<ScrollRect>("Template", dropdown);
            AddTo<UIDropdownTemplateSetting>(template.gameObject);
            AddTo<UISettingsDropdownController>(template.gameObject);
            var viewport = Add<RectTransform>("Viewport", template);
            viewport.sizeDelta = new Vector2(400f, 300f);
            var content = Add<RectTransform>("Content", viewport);
            var item = Add<Toggle>("Item", content);
            item.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 60f);
            var itemLabel = Add<TextMeshProUGUI>("Item Label", item);
            template.Set("m_Content", content).Set("m_Viewport", viewport);
            dropdown.Set("m_Template", template.GetComponent<RectTransform>()).Set("m_CaptionText", caption).Set("m_ItemText", itemLabel);
            return row.Set("dropdown", dropdown)
                .Set("left", Add<Button>("Left", row))
                .Set("right", Add<Button>("Right", row));
        }

        /// <summary>
        /// Button feedbacks holding the scale feedback labelled "Scale" that the buttons look up.
        /// </summary>
        private static MMFeedbacks ScaleFeedbacks(Component button)
        {
            var feedbacks = AddTo<MMFeedbacks>(button.gameObject);
            feedbacks.Feedbacks.Add(Add<MMFeedbackScale>("Scale", button).Set("Label", "Scale"));
            return feedbacks;
        }

        /// <summary>
        /// The inventory screen's class preview: the archetype and class names, the icon, and the
        /// perk panel shown on hover.
        /// </summary>
        private static UICharacterClassPreviewInfo ClassPreview(Component parent)
        {
            var preview = Add<UICharacterClassPreviewInfo>("Class Preview", parent);
            AddTo<HorizontalLayoutGroup>(preview.gameObject);
            var className = Add<TextMeshProUGUI>("Class Name", preview);
            AddTo<Localize>(className.gameObject);
            AddTo<LayoutElement>(className.gameObject);
            var archetypeName = Add<TextMeshProUGUI>("Archetype Name", preview);
            AddTo<LayoutElement>(archetypeName.gameObject);
            var perks = Add<UICharacterInfoPanel>("Perk Info", preview);
            perks.Set("canvasGroup", AddTo<CanvasGroup>(perks.gameObject)).Set("contentTransform", Add<RectTransform>("Perks", perks));
            var hover = Add<RectTransform>("Hover", preview);
            return preview.Set("txtClassName", className)
                .Set("txtArchetypeName", archetypeName)
                .Set("icon", Add<Image>("Icon", preview))
                .Set("_inforPerk", perks)
                .Set("hover", AddTo<Image>(hover.gameObject))
                .Set("_rectTransformPreviewInfo", AddTo<RectTransform>(preview.gameObject))
                .Set("_pointer", AddTo<UIHandlePointer>(preview.gameObject));
        }

        private static UberButton UberButton(string name, Component parent)
        {
            var button = Add<UberButton>(name, parent);
            AddTo<CustomHighlight>(button.gameObject);
            return button.Set("button", AddTo<Button>(button.gameObject)).Set("text", Add<TextMeshProUGUI>("Text", button));
        }
    }
}
