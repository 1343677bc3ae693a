using System.Collections.Generic;
using DG.Tweening;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using Rewired;
using SCPE;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;
using Xunit;

namespace Game.Tests
{
    public class GameStateTests : EngineTest
    {
        private TAGameManager _game;
        private MainMenuManager _menu;
        private AutoSpawnManager _spawner;
        private LevelManager _level;
        private UISettings _settings;
        private Transform _victoryBanner;
        private GameConfig _config;

        private static GameStateMachine States => GameStateMachine.Instance;

        [Fact]
        public void GameOpensOnTheMainMenuWherePausingIsRefused()
        {
            LoadGame();
            Step();

            Assert.Equal(MasterGameState.MenuStart, _game.CurrentMasterGameState);
            Assert.Equal(StateID.MAINMENU, States.CurrentStateID);

            Press("Pause Game");
            Assert.Equal(StateID.MAINMENU, States.CurrentStateID);
            Assert.False(_game.IsPausedGame);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(States.ChangeState(StateID.PAUSE));
            Assert.Equal(StateID.MAINMENU, States.CurrentStateID);
        }

        [Fact]
        public void StartingFromTheMainMenuEntersTheStartAreaInNormalPlay()
        {
            LoadGame();
            Step();

            _menu.StartGame();
            Step(30);

            Assert.Equal(MasterGameState.StartArea, _game.CurrentMasterGameState);
            Assert.Equal(StateID.NORMAL, States.CurrentStateID);
            Assert.False(_menu.IsShowMainMenu);
        }

        [Fact]
        public void PauseButtonPausesTheRunAndBackResumesItUnlessSettingsAreOpen()
        {
            LoadGame();
            Step();
            EnterRun(0);
            int unpaused = 0;
            _game.OnUnpauseGame += () => unpaused++;

            Press("Pause Game");
            Assert.Equal(StateID.PAUSE, States.CurrentStateID);
            Assert.True(_game.IsPausedGame);
            Assert.Equal(0f, Time.timeScale);

            _game.ShowUISettings();
            Press("Back");
            Assert.Equal(StateID.PAUSE, States.CurrentStateID);
            _game.HideUISettings();
            Assert.Equal(StateID.PAUSE, States.CurrentStateID);

            Press("Back");
            Assert.Equal(StateID.NORMAL, States.CurrentStateID);
            Assert.False(_game.IsPausedGame);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(1, unpaused);
        }

        [Fact]
        public void WinningTheLastFloorEndsTheRunInVictoryWhichRefusesPause()
        {
            LoadGame();
            Step();
            EnterRun(_config.standardFloorCount - 1);
            int finalVictories = 0;
            _game.OnFinalVictory += () => finalVictories++;

            _spawner.WinFloor();
            Step(30);

            Assert.Equal(1, finalVictories);
            Assert.Equal(StateID.VICTORY, States.CurrentStateID);
            Press("Pause Game");
            Assert.Equal(StateID.VICTORY, States.CurrentStateID);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(States.ChangeState(StateID.PAUSE));
            Assert.False(States.ChangeState(StateID.INVENTORY));
            Assert.Equal(StateID.VICTORY, States.CurrentStateID);
        }

        [Fact]
        public void WinningAnEarlierFloorClearsTheStageThenOpensTheInventory()
        {
            LoadGame();
            Step();
            EnterRun(0);
            int finalVictories = 0;
            _game.OnFinalVictory += () => finalVictories++;

            _spawner.WinFloor();
            Step();

            Assert.Equal(StateID.STAGECLEAR, States.CurrentStateID);
            Assert.True(_victoryBanner.gameObject.activeSelf);

            // The pick-ups are pulled in for 1.5 s, then the slash transition covers the screen.
            Step(2 * 60);
            Assert.Equal(StateID.INVENTORY, States.CurrentStateID);
            Assert.Equal(0, finalVictories);
        }

        /// <summary>Stands in for the opening of a run: StartRun first puts the game in its InGame phase (the floor
        /// itself needs the hero and a generated map, which this scene does not hold).</summary>
        private void EnterRun(int floor)
        {
            CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>().ChangeState(MasterGameState.InGame);
            _level.CurrentLevel = floor;
        }

        /// <summary>Presses an action's button for one frame.</summary>
        private static void Press(string action)
        {
            ReInput.players.GetPlayer(0).PressButton(action);
            Step();
        }

        private static T Add<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        private static T Asset<T>(string path) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            EngineLoop.RegisterAsset(path, asset);
            return asset;
        }

        /// <summary>The game scene's flow and the managers it reaches, with the data they load by path.</summary>
        private void LoadGame()
        {
            _config = Asset<GameConfig>("GameConfig");
            _config.standardFloorCount = 3;
            var items = Asset<InventoryItemManifest>("Manifests/InventoryItemManifest");
            Asset<CharacterDataManifest>("Manifests/CharacterDataManifest");
            Asset<ConditionManifest>("Manifests/ConditionManifest_MAIN").list = new List<UnlockableEntry>();
            var enemies = ScriptableObject.CreateInstance<EnemyManifest>();
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.components.Add(ScriptableObject.CreateInstance<Transition>());
            profile.components.Add(ScriptableObject.CreateInstance<Overlay>());
            var effects = new List<ScreenEffectManager.TransitionEffectConfiguration>();
            foreach (var effect in new[] { TransitionEffect.FadeOut, TransitionEffect.Slash, TransitionEffect.CircleRipple })
            {
                effects.Add(new ScreenEffectManager.TransitionEffectConfiguration { effectID = effect, duration = 0.25f });
            }
            var sounds = ScriptableObject.CreateInstance<SoundCollection>();
            sounds.sounds = new List<GameSoundElement>();
            sounds.soundVariants = new List<GameSoundVariantElements>();
            var theme = ScriptableObject.CreateInstance<ThematicProfile>();
            theme.floorChances = theme.wallChances = theme.railingChances = theme.colorThemeChances = new List<ThematicChance>();
            theme.colorData = new List<ThematicColorData> { new ThematicColorData() };

            EngineLoop.Load(() =>
            {
                var volume = Add<Volume>("Volume");
                volume.profile = profile;
                var screenEffects = Add<ScreenEffectManager>("ScreenEffectManager");
                Set(screenEffects, "_targetVolume", volume);
                Set(screenEffects, "_secondTargetVolume", volume);
                Set(screenEffects, "effects", effects);
                _menu = Add<MainMenuManager>("MainMenuManager");
                Set(_menu, "compositionPrefab", EngineLoop.Prefab("Main Menu"));
                Set(_menu, "globalVolume", volume);
                Set(_menu, "mainMenuVolume", volume);
                Set(_menu, "camera", Add<Camera>("Camera"));
                Set(_menu, "_rootTransform", new GameObject("Main Menu Root").transform);
                var collector = Add<CollectorManager>("CollectorManager");
                var gameMaster = Add<AutoGameMaster>("AutoGameMaster");
                var thematic = gameMaster.gameObject.AddComponent<ThematicController>();
                Set(thematic, "thematicProfile", theme);
                Set(thematic, "mapMaterial", new Material(Shader.Find("Standard")));
                Set(Add<GameLifetimeScope>("GameLifetimeScope"), "autoRegisterComponents",
                    new List<Transform> { screenEffects.transform, _menu.transform, collector.transform, gameMaster.transform });

                Set(Add<DataManager>("DataManager"), "enemyManifest", enemies);
                var stateMachine = Add<GameStateMachine>("GameStateMachine");
                _level = Add<LevelManager>("LevelManager");
                Add<MapGenerator>("MapGenerator");
                Add<SpawnPropManager>("SpawnPropManager");
                Add<EntityPropProvider>("EntityPropProvider");
                Add<UIGetInputRewired>("UIGetInputRewired");
                var sound = Add<SoundManager>("SoundManager");
                sound.gameObject.AddComponent<AudioSource>();
                sound.soundCollection = sounds;
                _spawner = Add<AutoSpawnManager>("AutoSpawnManager");
                Set(_spawner, "indiPrefabs", EngineLoop.Prefab("Spawn Indicator"));
                Set(_spawner, "vfxEliteEnemyPrefab", EngineLoop.Prefab("Elite VFX"));
                var area = Add<StartAreaManager>("StartAreaManager");
                Set(area, "mapPrefab", EngineLoop.Prefab("Start Area"));
                Set(area, "armoryRoomPrefab", EngineLoop.Prefab("Armory Room"));

                var characterManager = Add<CharacterManager>("CharacterManager");
                Set(characterManager.gameObject.AddComponent<DPSTracker>(), "itemManifest", items);
                characterManager.gameObject.AddComponent<LifeStealTracker>();
                Set(characterManager, "tagManifest", ScriptableObject.CreateInstance<TagManifest>());
                Set(characterManager, "inventoryGrid", Add<InventoryGrid>("Character Inventory Grid"));
                Set(characterManager, "_aimingMode", ScriptableObject.CreateInstance<IntVariable>());
                Set(characterManager, "_cameraShake", ScriptableObject.CreateInstance<IntVariable>());

                var victory = Add<UILevelVictory>("UI Level Victory");
                _victoryBanner = new GameObject("Victory").transform;
                Set(victory, "tfVictory", _victoryBanner);
                Set(victory, "tweenAppearAnimation", victory.gameObject.AddComponent<DOTweenAnimation>());
                _settings = Add<UISettings>("UI Settings");
                Set(_settings, "btnBack", Add<UnityEngine.UI.Button>("Settings Back Button"));
                _settings.gameObject.SetActive(false);

                _game = Add<TAGameManager>("TAGameManager");
                Set(_game, "selectedDifficulty", ScriptableObject.CreateInstance<DifficultyModifierData>());
                Set(_game, "defaultHeroData", ScriptableObject.CreateInstance<CharacterData>());
                Set(_game, "characterManager", characterManager);
                Set(_game, "levelManager", _level);
                Set(_game, "startAreaManager", area);
                Set(_game, "mainMenuManager", _menu);
                Set(_game, "gameStateMachine", stateMachine);
                Set(_game, "uiLevelVictory", victory);
                Set(_game, "uiSettings", _settings);
                Set(_game, "autoInitializationList", new List<Transform>());
                Set(_game, "_gameConfig", _config);
                Set(_game, "sceneReadyVariable", ScriptableObject.CreateInstance<BoolVariable>());
                Set(_game, "i2Loader", EngineLoop.Prefab("I2 Loader"));
                Set(_game, "_damageNumberScale", ScriptableObject.CreateInstance<FloatVariable>());
                Set(_game, "levelDataManifest", ScriptableObject.CreateInstance<LevelDataManifest>());
                Set(_game, "enemyManifest", enemies);
            });
        }
    }
}
