using System.Collections.Generic;
using System.Reflection;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using SCPE;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using VContainer;
using Xunit;

namespace Game.Tests
{
    public class UnlockTests : EngineTest
    {
        private TAGameManager _game;
        private UICompletedAchievement _popup;

        private static IUnlockStatusProvider Unlocks => CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();

        [Fact]
        public void MeetingAConditionUnlocksItsRewardAndReportsTheAchievementOnce()
        {
            var hero = ScriptableObject.CreateInstance<CharacterData>();
            hero.characterID = CharacterID.Yurij;
            var collector = Comparison("ACH_Collector", CollectorEventType.MaterialChanged, 50);
            var terms = new LanguageSourceData();
            terms.languages.Add("English");
            terms.terms.Add(new TermData { Term = "ACH_COLLECTOR_ACHIEVEMENT_NAME", Languages = new[] { "Collector" } });
            LocalizationManager.AddSource(terms);
            LoadGame(new UnlockableEntry { condition = collector, unlockReward = hero, rewardMaterial2 = 3 });
            int reported = 0;
            CollectorManager.Instance.OnShowCompletedAchievement += _ => reported++;

            DataManager.Instance.AddMaterial(20);
            Assert.False(Unlocks.IsCharacterUnlocked(hero));
            Assert.False(Unlocks.IsItemUnlocked(hero, out _));
            Assert.Equal(0, reported);

            DataManager.Instance.AddMaterial(40);
            Assert.True(Unlocks.IsItemUnlocked(hero, out bool isReward));
            Assert.True(isReward);
            Assert.True(Unlocks.IsCharacterUnlocked(hero));
            Assert.Empty(Unlocks.LockedConditions);
            Assert.Equal(1, reported);
            Assert.True(_popup.gameObject.activeSelf);
            Assert.Equal("Collector", Get<TextMeshProUGUI>(_popup, "nameQuest").text);
            Assert.Equal(3, DataManager.Instance.GlobalGameData.material2);

            DataManager.Instance.AddMaterial(10);
            Assert.Equal(1, reported);
            Assert.Equal(3, DataManager.Instance.GlobalGameData.material2);

            CollectorManager.Instance.Reload();
            Assert.True(Unlocks.IsCharacterUnlocked(hero));
        }

        [Fact]
        public void CombinedConditionUnlocksOnlyOnceAllItsPartsAreMet()
        {
            var feature = ScriptableObject.CreateInstance<FeatureData>();
            feature.featureID = FeatureID.TemporaryPosition;
            var veteran = ScriptableObject.CreateInstance<CombinedCondition>();
            veteran.name = "ACH_Veteran";
            veteran.childrenConditions = new[]
            {
                Total("Hunter", CollectorEventType.KillCount, 10),
                Comparison("Hoarder", CollectorEventType.MaterialChanged, 50)
            };
            LoadGame(new UnlockableEntry { condition = veteran, unlockReward = feature });

            _game.IncreaseKillCount(4);
            _game.IncreaseKillCount(6);
            Assert.False(Unlocks.IsFeatureUnlocked(FeatureID.TemporaryPosition));

            DataManager.Instance.AddMaterial(50);
            Assert.True(Unlocks.IsFeatureUnlocked(FeatureID.TemporaryPosition));
            Assert.True(Unlocks.IsItemUnlocked(feature, out _));
        }

        [Fact]
        public void ConditionCountsNoEventBeforeItsPrerequisiteIsUnlocked()
        {
            var item = ScriptableObject.CreateInstance<InventoryItemData>();
            var hoarder = Comparison("ACH_Hoarder", CollectorEventType.MaterialChanged, 50);
            var butcher = Total("ACH_Butcher", CollectorEventType.KillCount, 5);
            LoadGame(
                new UnlockableEntry { condition = hoarder },
                new UnlockableEntry { condition = butcher, unlockReward = item, prerequisites = new Condition[] { hoarder } });
            var butcherData = Unlocks.LockedConditions.Find(x => x.Condition == butcher);

            _game.IncreaseKillCount(5);
            Assert.False(Unlocks.IsItemUnlocked(item, out _));
            Assert.False(Unlocks.CheckPrerequisiteUnlockCondition(butcherData));

            DataManager.Instance.AddMaterial(50);
            Assert.True(Unlocks.CheckPrerequisiteUnlockCondition(butcherData));
            Assert.False(Unlocks.IsItemUnlocked(item, out _));

            _game.IncreaseKillCount(5);
            Assert.True(Unlocks.IsItemUnlocked(item, out _));
        }

        private static Condition Comparison(string name, CollectorEventType eventType, int atLeast)
        {
            var condition = Total(name, eventType, atLeast);
            condition.parameters.collectValueSatisfyComparision = true;
            condition.parameters.valueComparator = ConditionValueCompareOperator.GREATER_OR_EQUAL;
            return condition;
        }

        internal static Condition Total(string name, CollectorEventType eventType, int target)
        {
            var condition = ScriptableObject.CreateInstance<Condition>();
            condition.name = name;
            condition.eventType = eventType;
            condition.parameters.targetValue = target;
            return condition;
        }

        private static T Add<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        private static T Asset<T>(string path) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            EngineLoop.RegisterAsset(path, asset);
            return asset;
        }

        /// <summary>The game scene with the conditions of <paramref name="entries"/>, the managers that send
        /// the collector its events, and the completed-achievement pop-up.</summary>
        private void LoadGame(params UnlockableEntry[] entries)
        {
            var config = Asset<GameConfig>("GameConfig");
            var items = Asset<InventoryItemManifest>("Manifests/InventoryItemManifest");
            Asset<CharacterDataManifest>("Manifests/CharacterDataManifest");
            Asset<ConditionManifest>("Manifests/ConditionManifest_MAIN").list = new List<UnlockableEntry>(entries);
            var enemies = ScriptableObject.CreateInstance<EnemyManifest>();
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.components.Add(ScriptableObject.CreateInstance<Transition>());
            profile.components.Add(ScriptableObject.CreateInstance<Overlay>());
            var theme = ScriptableObject.CreateInstance<ThematicProfile>();
            theme.floorChances = theme.wallChances = theme.railingChances = theme.colorThemeChances = new List<ThematicChance>();
            theme.colorData = new List<ThematicColorData> { new ThematicColorData() };
            // The pop-up queue is static, kept across scenes: a freshly started game has it empty.
            typeof(CompletedAchievementManager).GetField("displayQueue", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Queue<ConditionData>());
            var popup = EngineLoop.Prefab("UI Completed Achievement");
            popup.AddComponent<RectTransform>();
            _popup = popup.AddComponent<UICompletedAchievement>();
            Set(_popup, "_canvasGroup", popup.AddComponent<CanvasGroup>());
            Set(_popup, "icon", popup.AddComponent<Image>());
            Set(_popup, "container", popup.GetComponent<RectTransform>());
            foreach (var text in new[] { "nameQuest", "description", "textUnlockObject" })
            {
                var child = EngineLoop.Prefab(text);
                child.transform.SetParent(popup.transform);
                Set(_popup, text, child.AddComponent<TextMeshProUGUI>());
            }
            Set(_popup, "unlockObject", Get<TextMeshProUGUI>(_popup, "textUnlockObject").gameObject);

            EngineLoop.Load(() =>
            {
                var volume = Add<Volume>("Volume");
                volume.profile = profile;
                var screenEffects = Add<ScreenEffectManager>("ScreenEffectManager");
                Set(screenEffects, "_targetVolume", volume);
                Set(screenEffects, "_secondTargetVolume", volume);
                Set(screenEffects, "effects", new List<ScreenEffectManager.TransitionEffectConfiguration>());
                var menu = Add<MainMenuManager>("MainMenuManager");
                Set(menu, "compositionPrefab", EngineLoop.Prefab("Main Menu"));
                Set(menu, "globalVolume", volume);
                Set(menu, "mainMenuVolume", volume);
                Set(menu, "camera", Add<Camera>("Camera"));
                Set(menu, "_rootTransform", new GameObject("Main Menu Root").transform);
                var collector = Add<CollectorManager>("CollectorManager");
                var gameMaster = Add<AutoGameMaster>("AutoGameMaster");
                var thematic = gameMaster.gameObject.AddComponent<ThematicController>();
                Set(thematic, "thematicProfile", theme);
                Set(thematic, "mapMaterial", new Material(Shader.Find("Standard")));
                Set(Add<GameLifetimeScope>("GameLifetimeScope"), "autoRegisterComponents",
                    new List<Transform> { screenEffects.transform, menu.transform, collector.transform, gameMaster.transform });

                Set(Add<DataManager>("DataManager"), "enemyManifest", enemies);
                var stateMachine = Add<GameStateMachine>("GameStateMachine");
                var level = Add<LevelManager>("LevelManager");
                Add<MapGenerator>("MapGenerator");
                Add<SpawnPropManager>("SpawnPropManager");
                Add<EntityPropProvider>("EntityPropProvider");
                Add<UIGetInputRewired>("UIGetInputRewired");
                var spawner = Add<AutoSpawnManager>("AutoSpawnManager");
                Set(spawner, "indiPrefabs", EngineLoop.Prefab("Spawn Indicator"));
                Set(spawner, "vfxEliteEnemyPrefab", EngineLoop.Prefab("Elite VFX"));
                var achievements = Add<CompletedAchievementManager>("CompletedAchievementManager");
                Set(achievements, "completedAchievementPrefab", _popup);
                Set(achievements, "_rootTransform", new GameObject("Achievement Root").transform);

                var characterManager = Add<CharacterManager>("CharacterManager");
                Set(characterManager.gameObject.AddComponent<DPSTracker>(), "itemManifest", items);
                characterManager.gameObject.AddComponent<LifeStealTracker>();
                Set(characterManager, "tagManifest", ScriptableObject.CreateInstance<TagManifest>());
                Set(characterManager, "inventoryGrid", Add<InventoryGrid>("Character Inventory Grid"));
                Set(characterManager, "_aimingMode", ScriptableObject.CreateInstance<IntVariable>());
                Set(characterManager, "_cameraShake", ScriptableObject.CreateInstance<IntVariable>());

                _game = Add<TAGameManager>("TAGameManager");
                Set(_game, "selectedDifficulty", ScriptableObject.CreateInstance<DifficultyModifierData>());
                Set(_game, "defaultHeroData", ScriptableObject.CreateInstance<CharacterData>());
                Set(_game, "characterManager", characterManager);
                Set(_game, "levelManager", level);
                Set(_game, "mainMenuManager", menu);
                Set(_game, "gameStateMachine", stateMachine);
                Set(_game, "autoInitializationList", new List<Transform>());
                Set(_game, "_gameConfig", config);
                Set(_game, "sceneReadyVariable", ScriptableObject.CreateInstance<BoolVariable>());
                Set(_game, "i2Loader", EngineLoop.Prefab("I2 Loader"));
                Set(_game, "_damageNumberScale", ScriptableObject.CreateInstance<FloatVariable>());
                Set(_game, "levelDataManifest", ScriptableObject.CreateInstance<LevelDataManifest>());
                Set(_game, "enemyManifest", enemies);
            });
            Step();
            _popup = Object.FindObjectOfType<UICompletedAchievement>(true);
        }
    }
}
