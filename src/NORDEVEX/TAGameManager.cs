/*
 * Runs one game scene from start to finish. It spawns and removes the hero, owns the ECS world
 * container, and starts, restarts and ends runs. It also moves play from floor to floor and
 * handles pause, time scale, graphics settings and debug keys. Awake gets its services from
 * CoreLifetimeScope.SharedContainer, may spawn the hero, builds the world and hooks up the
 * state-machine handlers. Start then picks the entry mode from GameConfig. Two state machines
 * drive it: the master one (menu, start area, in game) and the in-run GameStateMachine, whose
 * STAGECLEAR, DEAD and VICTORY states trigger the victory routine and run recording. Runs go
 * through StartRun or RestartRun, then ProceedToNextLevel, and end in TerminateRun, with
 * OnRunStart and OnRunEnd doing the per-run resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityAtoms.BaseAtoms;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Unity.Physics;
using VContainer;
using VContainer.Unity;

namespace NORDEVEX
{
    /// <summary>
    /// An order of -101 makes Awake, Start and Update run before those of scripts with a higher
    /// order, such as the default 0. Instance and the ECS world container are therefore set before
    /// those scripts' own Awake runs.
    /// </summary>
    [DefaultExecutionOrder(-101)]
    public class TAGameManager : MonoBehaviour, IHeroPositionProvider, IPauseGame, IGameStateProvider,
        MMEventListener<MMGameEvent>
    {
        #region Var & Component

        /// <summary>
        /// Difficulty used by CurrentDifficultyModifier when DataManager has none selected.
        /// </summary>
        [SerializeField] private DifficultyModifierData selectedDifficulty;
        /// <summary>
        /// Character used by CurrentCharacterData when DataManager has no character selected.
        /// </summary>
        [SerializeField] private CharacterData defaultHeroData;

        [SerializeField] private CharacterManager characterManager;
        [SerializeField] private LevelManager levelManager;
        [SerializeField] private StartAreaManager startAreaManager;
        [SerializeField] private MainMenuManager mainMenuManager;
        [SerializeField] private UIInventoryManagementScreen uiInventoryManagement;
        [SerializeField] private NORDEVEX.FSM.GameStateMachine gameStateMachine;
        [SerializeField] private UILevelVictory uiLevelVictory;
        /// <summary>
        /// SetCameraFollow sets this camera's Follow target, and SetVirtualCameraDamping reads its
        /// transposer. SetVirtualCameraDamping uses the camera without a null check, so it has to
        /// be assigned.
        /// </summary>
        [SerializeField] private CinemachineVirtualCamera _trackingCamera;
        [SerializeField] private UISettings uiSettings;
        /// <summary>
        /// In Awake, every MonoBehaviour on these transforms that implements IInitialization gets
        /// Initialization called once, in list order and then component order.
        /// </summary>
        [SerializeField] private List<Transform> autoInitializationList;
        [SerializeField] private GameConfig _gameConfig;
        /// <summary>
        /// Set to true at the end of Start in each of the three start modes.
        /// </summary>
        [SerializeField] private BoolVariable sceneReadyVariable; 
        [SerializeField] private GameObject i2Loader; 

        [Header("Variables")]
        [SerializeField] private FloatVariable _damageNumberScale;

        /// <summary>
        /// Only the first instance's Awake assigns this; a later instance leaves it pointing at the
        /// first.
        /// </summary>
        public static TAGameManager Instance;
        /// <summary>
        /// Scales the unpaused time scale. For example, 2 gives Time.timeScale 2 once the game is
        /// unpaused, while a paused game stays at 0.
        /// </summary>
        [SerializeField] private float timescaleMultiplier = 1f;
        public GameConfig GameConfig => _gameConfig;
        /// <summary>
        /// True only in NORMAL, STAGECLEAR or VICTORY; any other in-run state, such as PAUSE or
        /// DEAD, gives false.
        /// </summary>
        public bool IsGameStateAllowsMovement =>
            gameStateMachine.IsState(FSM.StateID.NORMAL) ||
            gameStateMachine.IsState(FSM.StateID.STAGECLEAR) ||
            gameStateMachine.IsState(FSM.StateID.VICTORY);
        public bool IsGameStarted => _isGameStarted;

        public System.Action eventGraphicQualityChanged;
        public event Action<bool> OnUISetting;
        public System.Action<bool> eventOnMainMenuHoverAnimation;
        public bool IsPausedGame => isPaused;

        private GraphicQuality _currentGraphicQuality = GraphicQuality.Normal;
        private VfxQuality _currentVfxQuality = VfxQuality.High;
        public GraphicQuality CurrentGraphicQuality => _currentGraphicQuality;
        public VfxQuality CurrentVfxQuality => _currentVfxQuality;

        /// <summary>
        /// Before Awake resolves the master state machine, this reports Pregame.
        /// </summary>
        public NORDEVEX.FSM.MasterGameState CurrentMasterGameState => _masterStateMachine?.CurrentState ?? NORDEVEX.FSM.MasterGameState.Pregame;
        public Vector3 DefaultHeroScale => _defaultHeroScale;
        public Transform HeroTransform => targetTransform;
        public Hero Hero => _hero;
        public LevelDataManifest LevelDataManifest => levelDataManifest;
        public EnemyManifest EnemyManifest => enemyManifest;

        /// <summary>
        /// Uses Unity object truthiness, so a null or destroyed selected character falls back to
        /// defaultHeroData.
        /// </summary>
        public CharacterData CurrentCharacterData =>
            DataManager.Instance.SelectedCharacter ? DataManager.Instance.SelectedCharacter : defaultHeroData;

        /// <summary>
        /// Checks both DataManager.Instance and its selection before falling back to the serialized
        /// difficulty.
        /// </summary>
        public DifficultyModifierData CurrentDifficultyModifier =>
            (DataManager.Instance != null && DataManager.Instance.SelectedDifficultyModifier != null)
                ? DataManager.Instance.SelectedDifficultyModifier
                : selectedDifficulty;

        /// <summary>
        /// Becomes false once ReloadCharacter, TerminateRun or the OnRunEnd handler clears _hero.
        /// </summary>
        public bool IsCharacterLoaded => _hero != null;
        #endregion

        #region State

        /// <summary>
        /// Resolved from the shared container in Awake, before any handler that uses it is hooked
        /// up.
        /// </summary>
        private NORDEVEX.FSM.MasterGameStateMachine _masterStateMachine;
        private ITransitionManager _transitionManager;
        private IStatisticTracker _statisticTracker;
        private IUnlockStatusProvider _unlockStatusProvider;
        /// <summary>
        /// Set by PauseGame and cleared by UnpauseGameInner. While it is true, the
        /// TimescaleMultiplier setter keeps time at 0.
        /// </summary>
        private bool isPaused = false;
        /// <summary>
        /// Set at the end of StartRun and cleared by TerminateRun.
        /// </summary>
        private bool _isGameStarted = false;

        private Hero _hero;
        private Vector3 _defaultHeroScale;
        /// <summary>
        /// The hero transform the camera follows. InitializeCharacter sets it and the OnRunEnd
        /// handler clears it.
        /// </summary>
        private Transform targetTransform;

        /// <summary>
        /// Update adds to elapsedTime on every in-game frame. OnRunStart sets runTime back to 0,
        /// and runTime grows only in NORMAL or END; elapsedTime is not reset there.
        /// </summary>
        private float elapsedTime = 0;
        private float runTime = 0;

        /// <summary>
        /// Created on the first DoTrailerZoomEffect and reused after that.
        /// </summary>
        private MMF_Player _cameraZoomFeedbackComp;

        /// <summary>
        /// The handlers Awake adds to OnRunStart reset the per-run flags, and the ones it adds to
        /// OnRunEnd save collector data and drop the hero references.
        /// </summary>
        public event Action OnRunStart;
        public event Action OnRunEnd;
        public event Action OnCharacterLoaded;
        public event Action OnFinalVictory;
        #endregion

        #region DataLoad

        /// <summary>
        /// True from the frame in which Back unpaused the game. It is cleared on the next frame
        /// without a Back press.
        /// </summary>
        private bool usingKey = false;

        [SerializeField] private LevelDataManifest levelDataManifest;
        [SerializeField] private EnemyManifest enemyManifest;

        public bool UsingKeyBack => usingKey;

        public event Action OnPauseGame;
        public event Action OnUnpauseGame;
        #endregion
        #region Life Cycle
        /// <summary>
        /// Created by InitWorld during Awake and disposed in OnDestroy.
        /// </summary>
        private WorldContainer _worldContainer;
        public System.Action eventEcsWorldCreated;
        /// <summary>
        /// The Shift+H debug key flips this to match the HUD's visibility.
        /// </summary>
        private bool _shouldShowHUD = true;

        /// <summary>
        /// Order matters here: the singleton and services come first, then the hero (if needed),
        /// then the ECS world, and only then the handlers that rely on them.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            GameObject.Instantiate(i2Loader);
            // This evaluates CurrentDifficultyModifier, which means DataManager.Instance and a
            // difficulty must already exist. InitWorld also needs DataManager.Instance.
            Debug.Log($"SelectedDifficulty {CurrentDifficultyModifier} instanceID {CurrentDifficultyModifier.GetInstanceID()}");
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.FSM.MasterGameStateMachine>();
            _transitionManager = CoreLifetimeScope.SharedContainer.Resolve<ITransitionManager>();
            _statisticTracker = CoreLifetimeScope.SharedContainer.Resolve<IStatisticTracker>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            Debug.Log("MasterStateMachine " + _masterStateMachine + " currentState: " +
                      _masterStateMachine.CurrentState);
            // Character run-ready behaviours hook onto the stage controller's ready signal.
            // ExecuteCharacterRunReadyBehaviours acts only when the first level (index 0) becomes
            // ready.
            CoreLifetimeScope.SharedContainer.Resolve<IStageController>().OnReady += ExecuteCharacterRunReadyBehaviours;

            // In gameplay start mode the hero is spawned synchronously here, before InitWorld
            // builds the ECS world.
            if (_gameConfig.StartModeIsGameplay)
            {
                
                InitializeCharacter();
            }

            InitWorld();

            gameStateMachine.onStateEnter += HandleGameStateDidChange;
            _masterStateMachine.OnStateChange += HandleMasterGameStateDidChange;
            mainMenuManager.OnStartGame += HandleMenuActionStartGame;
            // Runs Initialization on every IInitialization component found on the listed
            // transforms. Other components are skipped.
            autoInitializationList.ForEach(x =>
            {
                MonoBehaviour[] behaviors = x.GetComponents<MonoBehaviour>();
                foreach (MonoBehaviour b in behaviors)
                {
                    if (b is IInitialization init)
                    {
                        init.Initialization();
                    }
                }
            });
            // Raised by StartRun and RestartRun. Each run start adds one to the saved total run
            // count and makes a backup save.
            OnRunStart += () =>
            {
                // Clearing this lets RecordRunData write once in the new run.
                _runRecorded = false;
                runTime = 0f;
                _isFinalBossDie = false;
                _isFinalVictory = false;
                DataManager.Instance.SaveKeyTotalNumberRun(1);
                DataManager.Instance.CreateBackupSave();
            };
            // Raised by TerminateRun and RestartRun after the run-end behaviours. Clearing _hero
            // here makes IsCharacterLoaded false.
            OnRunEnd += () =>
            {
                CollectorManager.Instance.SaveIfDirty();
                targetTransform = null;
                _hero = null;
            };
            // The handler is registered before the value is assigned. The assignment below
            // therefore goes through OnDamageNumberScaleChange and is saved whenever it changes
            // the value.
            _damageNumberScale.Changed.Register(OnDamageNumberScaleChange);
            // Restores the scale saved in PlayerPrefs, or uses 1 on a first launch.
            if(PlayerPrefs.HasKey("DamageNumberScale"))
            {
                float previousScale = PlayerPrefs.GetFloat("DamageNumberScale");
                _damageNumberScale.Value = previousScale;
            }
            else
            {
                _damageNumberScale.Value = 1;
            }
        }

        private void OnEnable()
        {
            // While enabled, the manager listens for MMGameEvent, which OnMMEvent uses to catch
            // FinalBossDie.
            this.MMEventStartListening();
        }

        private void OnDisable()
        {
            this.MMEventStopListening();
        }
        /// <summary>
        /// Replaces the hero with a fresh one at the current hero's pose, or at the default pose
        /// when there is none. With destroyCurrentHero false, the old GameObject stays in the scene
        /// but is no longer referenced. OnCharacterLoaded is raised only when
        /// emitCharacterLoadEvent is true.
        /// </summary>
        public void ReloadCharacter(bool emitCharacterLoadEvent, bool destroyCurrentHero = true, bool reloadAtPreviousPosition = false )
        {
            Vector3? spawnPosition = null;
            Quaternion? spawnRotation = null;
            // With no current hero, both nullables stay null, so InitializeCharacter spawns at the
            // origin facing 180° about Y.
            if (_hero)
            {
                spawnPosition = _hero.transform.position;
                spawnRotation = _hero.transform.rotation;
                if (destroyCurrentHero)
                    GameObject.Destroy(_hero.gameObject);
                _hero = null;
            }
            InitializeCharacter(spawnPosition, spawnRotation);
            if(emitCharacterLoadEvent)
                OnCharacterLoaded?.Invoke();
        }

        /// <summary>
        /// Does nothing unless a hero is loaded. Otherwise it destroys the hero, marks the game as
        /// not started, and runs the character's run-end behaviours before raising OnRunEnd.
        /// </summary>
        void TerminateRun()
        {
            if (!IsCharacterLoaded) return;
            if (_hero)
            {
                GameObject.Destroy(_hero.gameObject);
                _hero = null;
            }
            _isGameStarted = false;
            // The run-end behaviours read CurrentCharacterData, so the selected character must
            // still be set at this point.
            ExecuteCharacterRunEndBehaviours();
            OnRunEnd?.Invoke();

        }
        /// <summary>
        /// Spawns the hero synchronously: WaitForCompletion blocks the main thread until the
        /// Addressables instance exists. Without a pose, it spawns at the origin rotated 180° about
        /// Y.
        /// </summary>
        void InitializeCharacter(Vector3? spawnPosition = null, Quaternion? spawnRotation = null)
        {
            CharacterData data = CurrentCharacterData;

            AssetReference assetReference = data.characterPrefab;
            var op = assetReference.InstantiateAsync(spawnPosition ?? Vector3.zero, spawnRotation ?? Quaternion.Euler(0,180,0), null);
            op.WaitForCompletion();
            var obj = op.Result;
            // When the hero GameObject is destroyed, NotifyOnDestroy releases the Addressables
            // instance. A plain GameObject.Destroy elsewhere therefore also frees it.
            var notifier = obj.AddComponent<NotifyOnDestroy>();
            notifier.AssetReference = assetReference;
            notifier.OnDestroyed += (_, _notifier) =>
            {
                Addressables.ReleaseInstance(_notifier.gameObject);
            };
            _hero = obj.GetComponent<Hero>();
            targetTransform = _hero.transform;
            // The default scale is recorded before any modification data is applied to the
            // transform below.
            _defaultHeroScale = targetTransform.localScale;
            _hero.ShowLight();
            // UpdateTargetTransform sets damping to 0, and the next line overrides it to 1 on all
            // axes.
            UpdateTargetTransform(targetTransform);
            SetVirtualCameraDamping(1, 1, 1);
            // Injection runs before the two initialization calls, so the hero's injected
            // dependencies are filled when they run.
            CoreLifetimeScope.SharedContainer.InjectGameObject(obj);

            _hero.PostSelectInitialization(data);

            // Modification data applies only when the character enables it and its asset key is
            // valid. It is loaded through the asset service and applied to the hero transform.
            if (data.useModificationData && data.modificationData.RuntimeKeyIsValid())
            {
                DataManager.Instance.AssetService.LoadModificationData(data).ApplyModification(targetTransform);
            }
            
            _hero.PostEnterGameInitialization();
        }

        /// <summary>
        /// Follows the new target with zero damping, so the camera snaps to it.
        /// </summary>
        private void UpdateTargetTransform(Transform aTargetTransform)
        {
            SetCameraFollow( aTargetTransform, 0);
        }

        /// <summary>
        /// Sets the tracking target when the camera exists, then applies the same damping on all
        /// three axes.
        /// </summary>
        public void SetCameraFollow(Transform target, float damping)
        {
            if (_trackingCamera != null)
            {
                _trackingCamera.Follow = target;
            }

            SetVirtualCameraDamping(damping, damping, damping);
        }

        /// <summary>
        /// Entering InGame or StartArea forces the in-run machine into NORMAL, whatever state it is
        /// currently in.
        /// </summary>
        void HandleMasterGameStateDidChange(NORDEVEX.FSM.MasterGameState masterGameState)
        {
            if (masterGameState == NORDEVEX.FSM.MasterGameState.InGame || masterGameState == NORDEVEX.FSM.MasterGameState.StartArea)
            {
                gameStateMachine.ForceChangeState(gameStateMachine.stateNormal);
            }

        }

        void HandleGameStateDidChange(NORDEVEX.FSM.StateID state)
        {
            // STAGECLEAR starts the floor-clear sequence, and DEAD records a lost run. VICTORY
            // records a won run, saves the next difficulty to beat and shows the victory screen.
            switch (state)
            {
                case NORDEVEX.FSM.StateID.STAGECLEAR:
                    StartCoroutine(LevelVictoryRoutine());
                    break;
                case NORDEVEX.FSM.StateID.DEAD:
                    RecordRunData(victory:false);
                    break;
                case NORDEVEX.FSM.StateID.VICTORY:
                    RecordRunData(victory:true);
                    // The difficulty beaten: the character's next one to beat is one past it.
                    DataManager.Instance.SaveDifficulty(new DifficultyCharacterData
                    {
                        characterID = CurrentCharacterData.characterID,
                        maxDifficulty = CurrentDifficultyModifier.difficultyID + 1
                    });
                    // The victory screen and its buttons back; nothing showed it at the final victory.
                    uiLevelVictory.Show();
                    break;
            }
        }

        /// <summary>
        /// Keeps a run from being recorded twice, for example by a death after a victory;
        /// OnRunStart clears it.
        /// </summary>
        private bool _runRecorded = false;
        /// <summary>
        /// Sends a run summary to the backend when it is enabled and the run got past floor 3. The
        /// floor number is CurrentLevel + 1: dying at level index 3 records floor 4, while index 2
        /// (floor 3) is skipped.
        /// </summary>
        void RecordRunData(bool victory)
        {
            int floor = levelManager.CurrentLevel + 1;
            if (_runRecorded || floor <= 3 || !_gameConfig.isUsingBackendService)
                return;
            var character = CurrentCharacterData;
            bool bossDefeated = false;
            var dpsTracking = characterManager.DPSTracker;
            // Reports the difficulty as its enum value plus one, so a difficultyID of 0 is sent as
            // 1.
            int difficultyLevel = (int)CurrentDifficultyModifier.difficultyID + 1;
            // Without a starter selection for this character, the item and weapon fields are sent
            // as empty strings.
            var isFindStartingItem = DataManager.Instance.TryGetStarterSelectionData(character.characterID, out var item);
            var itemID = isFindStartingItem ? item.itemID.ToString() : "";
            var weaponIDy = isFindStartingItem ? item.weaponID.ToString() : "";
            var id = "";
            // Uses the Steam user on Steam builds. When that is empty, or on other builds, it
            // falls back to the machine's device name.
            if (_gameConfig.isSteamBuild)
            {
                id = SteamManager.GetUser();
            }
            if (string.IsNullOrEmpty(id))
            {
                id = SystemInfo.deviceName;
            }

            RunData data = new RunData()
            {
                Player = id,
                Character = character.characterName,
                Difficulty = difficultyLevel,
                DefeatBoss = bossDefeated,
                Win = victory,
                Floor = floor,
                FinalDPS = (int)dpsTracking.DamagePerSec,
                TotalDamage = (int)dpsTracking.TotalDamageInARun,
                GoldEarned = dpsTracking.GoldEarned,
                EnemyKilled = dpsTracking.KillCount,
                InventorySize = uiInventoryManagement.AllCellUnLockInventory(),
                UniqueItem = itemID,
                StartingWeapon = weaponIDy
            };
            BackendService.SaveRun(data);
            _runRecorded = true;
        }

        /// <summary>
        /// Plays the load sound, shows the victory UI and pulls pickups in: 1.5 s first, then up to
        /// 4 s more until none remain. After a 0.15 s pause and an optional wait for E, a slash
        /// transition leads into the inventory management state.
        /// </summary>
        IEnumerator LevelVictoryRoutine()
        {
            SoundManager.Instance.PlayUISound(GameSoundID.LoadNext);
            uiLevelVictory.Show();
            yield return AttractPickUpRoutine(4f, 1.5f, null);
            
            yield return new WaitForSeconds(0.15f);
            // With manual stage switching, the routine waits frame by frame until E is pressed,
            // using the legacy Input API.
            if (_gameConfig.manualSwitchNextStage)
            {
                bool canSwitch = false;
                while (!canSwitch)
                {
                    if (Input.GetKeyDown(KeyCode.E))
                    {
                        canSwitch = true;
                    }
                    yield return null;
                }
            }

            // The callbacks nest: after the slash covers the screen, the state changes to
            // inventory management. Only when that change completes are the inventory shown, the
            // victory UI hidden and the UI layer transition played out.
            _transitionManager.TransitionIn(TransitionEffect.Slash, TransitionLayerOrder.Overlay, () =>
            {
                FSM.GameStateMachine.Instance.ChangeState(
                    FSM.GameStateMachine.Instance.inventoryManagementState, () =>
                    {
                        uiInventoryManagement.Show();
                        uiLevelVictory.Hide();
                        _transitionManager.TransitionOut(TransitionLayerOrder.UI);
                    });
            });
            
        }

        /// <summary>
        /// Asks every attractor to move toward the hero, waits firstDelay, then asks again each
        /// frame until no AttractorComponent entity remains or timer reaches timeOut. Both waits
        /// use scaled time, so they stall while timeScale is 0. func runs in either case: with (1,
        /// 0.2) it runs after at most about 1.2 s.
        /// </summary>
        public IEnumerator AttractPickUpRoutine(float timeOut, float firstDelay, CallbackFun func)
        {
            AttractsAllPickups();
            yield return new WaitForSeconds(firstDelay);
            float timer = 0;
            // AttractsAllPickups is called on every check, so AttractAll is issued again each
            // frame.
            while (!AttractsAllPickups() && timer < timeOut)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            func?.Invoke();
        }
        /// <summary>
        /// Returns true once no entity with AttractorComponent is left in the default world. The
        /// query is built anew on each call.
        /// </summary>
        bool AttractsAllPickups()
        {
            var attractorSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<AttractorSystem>();
            attractorSystem.AttractAll();
            return World.DefaultGameObjectInjectionWorld.EntityManager
                         .CreateEntityQuery(typeof(AttractorComponent))
                         .CalculateEntityCount() == 0;
        }
        
        #endregion

        /// <summary>
        /// These members forward to the world container, which InitWorld creates in Awake.
        /// </summary>
        public bool IsECSWorldInitialized => _worldContainer.IsECSWorldInitialized;
        public Dictionary<EnemyID, EnemyData> enemiesDataDict => _worldContainer.enemiesDataDict;
        public Dictionary<EnemyID, Entity> enemiesEntityDict => _worldContainer.enemiesEntityDict;
        public WorldContainer WorldContainer => _worldContainer;
        public bool EnableSystem => WorldContainer.EnableSystem;
        
        /// <summary>
        /// The creation event is hooked up before InitWorld runs. A creation signalled during
        /// InitWorld therefore still reaches eventEcsWorldCreated listeners.
        /// </summary>
        private void InitWorld()
        {
            _worldContainer = new WorldContainer(_gameConfig, enemyManifest, DataManager.Instance.AssetService);
            _worldContainer.eventEcsWorldCreated += () => { eventEcsWorldCreated?.Invoke(); };
            _worldContainer.InitWorld();
        }
        /// <summary>
        /// Disposes the ECS world container and stops saving damage-number scale changes.
        /// </summary>
        private void OnDestroy()
        {
            WorldContainer.Dispose();
            _damageNumberScale.Changed.Unregister(OnDamageNumberScaleChange);
        }
        /// <summary>
        /// Chooses the entry point from GameConfig: main menu, start area, or a run started at
        /// once. Each path ends by marking the scene ready. ResetGameState clears the selected
        /// character, so CurrentCharacterData falls back to defaultHeroData.
        /// </summary>
        private void Start()
        {
            if (_gameConfig.isReleaseBuild)
            {
                ConfigureForReleaseBuild();
            }
            if (_gameConfig.StartModeIsMainMenu)
            {
                _masterStateMachine.ChangeState(NORDEVEX.FSM.MasterGameState.MenuStart);
                ResetGameState();
                mainMenuManager.LoadMenu();
                sceneReadyVariable.Value = true;
            }
            else if (_gameConfig.StartModeIsStartArea)
            {
                _masterStateMachine.ChangeState(NORDEVEX.FSM.MasterGameState.StartArea);
                ResetGameState();
                startAreaManager.LoadArea();
                sceneReadyVariable.Value = true;
            }
            else
            {
                StartRun();
                sceneReadyVariable.Value = true;
            }
        }

        /// <summary>
        /// A non-zero vSyncCount makes Unity ignore targetFrameRate, so vsync sets the frame rate
        /// on platforms that honour it.
        /// </summary>
        void ConfigureForReleaseBuild()
        {
            Debug.Log("Config for Release Build!");
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 1;
            StartCoroutine(MoveToPrimaryDisplay());
        }

        /// <summary>
        /// With more than one display, moves the main window to the first listed display, to a
        /// point at half that display's width and height, and waits for the move to finish.
        /// </summary>
        IEnumerator MoveToPrimaryDisplay()
        {
            List<DisplayInfo> layouts = new List<DisplayInfo>();
            Screen.GetDisplayLayout(layouts);
            if (layouts?.Count > 1)
            {
                var mainDisplay = layouts[0];
                var op = Screen.MoveMainWindowTo(ref mainDisplay, new Vector2Int(layouts[0].width / 2, layouts[0].height / 2));
                yield return op;
                
            }
        }
        /// <summary>
        /// Reached from the main menu's start action. It enters StartArea, clears the character
        /// selection and loads the start area.
        /// </summary>
        void HandleMenuActionStartGame()
        {
            _masterStateMachine.ChangeState(NORDEVEX.FSM.MasterGameState.StartArea);
            ResetGameState();
            startAreaManager.LoadArea();
        }

        void ResetGameState()
        {
            DataManager.Instance.SelectedCharacter = null;
        }

        /// <summary>
        /// Acts only when level index 0 becomes ready, i.e. at the start of a run. The character
        /// manager is passed as both of the last two arguments.
        /// </summary>
        void ExecuteCharacterRunReadyBehaviours()
        {
            if(levelManager.CurrentLevel != 0) return;
            var character = CurrentCharacterData;
            foreach (CharacterBehavior behavior in character.behaviors)
            {
                behavior.OnRunReady(this, _unlockStatusProvider, characterManager, characterManager);
            }
        }
        /// <summary>
        /// Calls OnRunEnd on each behaviour of the current character. Callers run this before
        /// raising OnRunEnd, while the selection is still intact.
        /// </summary>
        void ExecuteCharacterRunEndBehaviours()
        {
            var character = CurrentCharacterData;
            foreach (CharacterBehavior behavior in character.behaviors)
            {
                behavior.OnRunEnd(this);
            }
        }

        

        #region Level Control
        /// <summary>
        /// Enters InGame and enables the ECS systems, then raises OnRunStart. It loads and starts
        /// level 0 with zero camera damping so the camera snaps, and then sends the StartRun game
        /// event.
        /// </summary>
        public void StartRun()
        {
            _masterStateMachine.ChangeState(NORDEVEX.FSM.MasterGameState.InGame);
            WorldContainer.EnableSystems();
            
            OnRunStart?.Invoke();
            Debug.Log("World Container Enabled, Start Level.");
            levelManager.LoadLevel(0);
            SetVirtualCameraDamping(0, 0, 0);
            levelManager.StartLevel();
            MMGameEvent.Trigger("StartRun");
            _isGameStarted = true;
        }
        /// <summary>
        /// Ends the run: the hero is destroyed (OnRunEnd drops the reference to it), run-end
        /// behaviours and OnRunEnd run, then ReloadCharacter spawns a fresh one at the default pose.
        /// </summary>
        public void RestartRun()
        {
            // The hero is destroyed here, and the OnRunEnd handler below drops the reference to
            // it.
            if (_hero)
                GameObject.Destroy(_hero.gameObject);
            ExecuteCharacterRunEndBehaviours();
            OnRunEnd?.Invoke();

            Debug.Log("Restart Current Run");

            // Systems are disabled while the entity clean is queued, then enabled again before the
            // new run begins.
            WorldContainer.DisableSystems();
            WorldContainer.QueueCleanEntities();

            WorldContainer.EnableSystems();
            _masterStateMachine.ChangeState(NORDEVEX.FSM.MasterGameState.InGame);
            
            // _hero is already null after OnRunEnd, so the new hero spawns at the default pose,
            // and no OnCharacterLoaded is raised.
            ReloadCharacter(false);
            // OnRunStart runs after the hero exists: it resets the per-run flags, adds to the run
            // count and makes a backup save.
            OnRunStart?.Invoke();
            
            // Reloads level 0 through the loading state, without playing transition-out effects.
            ProceedToLevel(0, false);

        }

        /// <summary>
        /// Only disables the ECS systems; the master state and the hero stay as they are.
        /// </summary>
        public void ExitGame()
        {
            WorldContainer.DisableSystems();
        }
        /// <summary>
        /// Works only from InGame or StartArea; from any other state it just logs. It disables the
        /// systems and queues the entity clean, ends the run, sends ExitArea, then switches to
        /// MenuStart and loads the menu.
        /// </summary>
        public void GoToMainMenu()
        {
            Debug.Log("Go To Main Menu from State " + _masterStateMachine.CurrentState);
            if (_masterStateMachine.CurrentState == NORDEVEX.FSM.MasterGameState.InGame ||
                _masterStateMachine.CurrentState == NORDEVEX.FSM.MasterGameState.StartArea)
            {
                WorldContainer.DisableSystems();
                WorldContainer.QueueCleanEntities();
                TerminateRun();
                MMGameEvent.Trigger("ExitArea");
                _masterStateMachine.ChangeState(NORDEVEX.FSM.MasterGameState.MenuStart);
                mainMenuManager.LoadMenu();
                
            }
        }

        /// <summary>
        /// Works only from InGame. It tears down like GoToMainMenu, but hands off to
        /// mainMenuManager.StartGame instead of changing the master state here.
        /// </summary>
        public void GoToCharacterSelect()
        {
            Debug.Log("Go To Start Area from State " + _masterStateMachine.CurrentState);
            if (_masterStateMachine.CurrentState == NORDEVEX.FSM.MasterGameState.InGame)
            {
                WorldContainer.DisableSystems();
                WorldContainer.QueueCleanEntities();
                TerminateRun();
                MMGameEvent.Trigger("ExitArea");
                mainMenuManager.StartGame();
            }
        }
        #endregion


        #region Debug
        
        /// <summary>
        /// Debug keys run only outside release builds. The Back/pause handling and the run timers
        /// below run in every build.
        /// </summary>
        void Update()
        {
          
            if (!_gameConfig.isReleaseBuild)
            {
                if (Input.GetKeyDown(KeyCode.H))
                {
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        var hud = FindObjectOfType<UIHUD>();
                        if (hud)
                        {
                            hud.ShowUIHUD(!hud.IsShow);
                            _shouldShowHUD = hud.IsShow;
                        }
                    }
                    else
                    {
                        var ui = FindObjectOfType<UIDisplayStats>();
                        if (ui)
                        {
                            ui.ToggleDPSText();
                        }
                    }
                }

                if (Input.GetKeyDown(KeyCode.KeypadPlus))
                {
                    characterManager.AddPermanentPowerUp(new Powerup
                    {
                        powerupStatID = PowerUpStatID.StartMagnet,
                        value = 1000,
                    });
                    characterManager.AddPermanentPowerUp(new Powerup
                    {
                        powerupStatID = PowerUpStatID.StartDefense,
                        value = 1000,
                    });
                    characterManager.AddPermanentPowerUp(new Powerup
                    {
                        powerupStatID = PowerUpStatID.StartPower,
                        value = 1000,
                    });
                    characterManager.RebuildStat();
                }
                if (Input.GetKeyDown(KeyCode.KeypadMultiply))
                {
                    characterManager.RestoreHealthpoint(999, true, true, HealthRestorationSource.Default);
                }

                if (Input.GetKeyDown(KeyCode.Alpha5))
                {
                    if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftShift))
                    {
                        // Holding LeftAlt or LeftShift steps one level back; otherwise 5 steps one
                        // level forward.
                        levelManager.CurrentLevel--;
                        Debug.Log("Decease One Level => " + levelManager.CurrentLevel);
                    }
                    else
                    {
                        levelManager.CurrentLevel++;
                        Debug.Log("Increase One Level => " + levelManager.CurrentLevel);
                    }
                }

                if (Input.GetKeyDown(KeyCode.Alpha6))
                {
                    levelManager.CurrentLevel = 18;
                    Debug.Log("Set Level => " + levelManager.CurrentLevel);
                }

                if (Input.GetKeyDown(KeyCode.P))
                {
                    PauseGame();
                }

                if (Input.GetKeyDown(KeyCode.O))
                {
                    // Restores the time scale only. It does not change the state machine or raise
                    // OnUnpauseGame.
                    UnpauseGameInner();
                }

                if (Input.GetKeyDown(KeyCode.Period))
                {
                    DataManager.Instance.AddMaterial(100, 100);
                }

                if (Input.GetKeyDown(KeyCode.Comma))
                {
                    DataManager.Instance.SubMaterial(100, 100);
                }

                if (Input.GetKeyDown(KeyCode.A))
                {
                    if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                    {
                        CollectorManager.Instance.UnlockAll();
                    }
                }

                if (Input.GetKeyDown(KeyCode.Z))
                {
                    if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                    {
                        CollectorManager.Instance.LockAll();
                        CollectorManager.Instance.ResetData();
                    }
                }

                // Uses GetKey, so the reset repeats on every frame the key is held.
                if (Input.GetKey(KeyCode.Semicolon))
                {
                    DataManager.Instance.ResetUnlockedItem();
                }

                if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.C))
                    {
                        DataManager.Instance.ResetSaveDifficulty();
                    }
                }

                if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.D))
                    {
                        foreach (var characterList in CollectorManager.Instance.UnlockedCharacters)
                        {
                            DataManager.Instance.SaveDifficulty(new DifficultyCharacterData
                            {
                                characterID = characterList.characterID,
                                maxDifficulty = DifficultyID.GrandMaster
                            });
                        }
                    }
                }

                if (Input.GetKeyDown(KeyCode.J))
                {
                    CollectorManager.Instance.DevUnlockAll();
                }

                if (Input.GetKeyDown(KeyCode.X))
                {
                    if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                    {
                        var cameraProfileManager = FindObjectOfType<CameraProfileManager>();
                        if (cameraProfileManager)
                        {
                            cameraProfileManager.SwitchNextCameraProfile();
                        }
                    }
                    else
                    {
                        DoTrailerZoomEffect();
                    }
                }
                // These cheats work only while the master state is InGame.
                if (_masterStateMachine.CurrentState == FSM.MasterGameState.InGame)
                {
                    if (Input.GetKeyDown(KeyCode.G))
                    {
                        characterManager.AddGold(1000);
                    }

                    if (Input.GetKeyDown(KeyCode.Minus))
                    {
                        characterManager.AddDamage(10);
                    }

                    if (Input.GetKeyDown(KeyCode.R) && characterManager.IsHeroDead)
                    {
                        characterManager.Revive();
                    }

                    if (Input.GetKeyDown(KeyCode.RightBracket))
                    {
                        // Adds 60 seconds to the level time with LeftShift held, otherwise 10.
                        levelManager.ElapsedTime +=
                            Input.GetKey(KeyCode.LeftShift) ? 60 : 10;
                    }

                    if (Input.GetKeyDown(KeyCode.V) && gameStateMachine.IsState(FSM.StateID.NORMAL))
                    {
                        FindObjectOfType<AutoSpawnManager>().WinFloor();
                        characterManager.HandleEndLevel();
                    }
                    if (Input.GetKeyDown(KeyCode.K))
                    {
                        if (Input.GetKey(KeyCode.LeftAlt))
                        {
                            BurnAll();
                        }
                        else
                        {
                            KillAll(true, true);
                        }

                    }

                    if (Input.GetKeyDown(KeyCode.L))
                    {
                        characterManager.TestLevelUp();
                    }

                    if (Input.GetKeyDown(KeyCode.U))
                    {
                        // Toggles the hero between a very long immunity and none.
                        if (!_hero.IsInvulnerability)
                        {
                            _hero.SetImmunity(9999);
                        }
                        else
                        {
                            _hero.SetImmunity(0, false);
                        }
                    }

                    if (Input.GetKeyDown(KeyCode.Slash))
                    {
                        SimulateMagnet();
                    }
                    if (Input.GetKeyDown(KeyCode.C) && gameStateMachine.IsState(FSM.StateID.NORMAL))
                    {
                        FindObjectOfType<LevelManager>().SpawnChestTest(_hero.transform.position);
                    }

                }
            }
           
            // Back while paused, with the settings panel closed, unpauses and returns early,
            // skipping the pause check and timers for this frame. A frame without Back clears
            // usingKey; a Back press in any other situation leaves it unchanged.
            if (UIGetInputRewired.Instance.GetButtonDown("Back"))
            {
                if ((gameStateMachine.IsState(FSM.StateID.PAUSE) && !uiSettings.IsShown() ))
                {
                    UnpauseGame();
                    usingKey = true;
                    return;
                }
            }
            else
            {
                usingKey = false;
            }
            if (CurrentMasterGameState == NORDEVEX.FSM.MasterGameState.InGame) 
            {
                // Pausing is allowed only from NORMAL. PauseGame runs in the callback, once the
                // state machine has entered the pause state.
                if (UIGetInputRewired.Instance.GetButtonDown("Pause Game") && gameStateMachine.IsState(FSM.StateID.NORMAL))
                {
                    gameStateMachine.ChangeState(gameStateMachine.statePause, () => { PauseGame(); });
                }

                // Both timers use scaled deltaTime, so paused time (timeScale 0) adds nothing.
                // runTime counts only NORMAL and END, while elapsedTime counts every in-game
                // frame.
                if (gameStateMachine.IsState(FSM.StateID.NORMAL) || gameStateMachine.IsState(FSM.StateID.END))
                {
                    runTime += Time.deltaTime;
                }

                elapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// On first use, loads the CameraZoomFeedback prefab from Resources, parents it to this
        /// manager and initializes it. Each call then refreshes its cache and plays it.
        /// </summary>
        void DoTrailerZoomEffect()
        {
            if (_cameraZoomFeedbackComp == null)
            {
                GameObject feedbackPref = Resources.Load<GameObject>("CameraZoomFeedback");
                _cameraZoomFeedbackComp = GameObject.Instantiate(feedbackPref, transform).GetComponent<MMF_Player>();
                _cameraZoomFeedbackComp.Initialization();
            }
            
            _cameraZoomFeedbackComp.RefreshCache();
            _cameraZoomFeedbackComp.PlayFeedbacks();
        }
        #endregion
        #region Magic
        /// <summary>
        /// Marks every AttractorComponent entity as attracted and writes the component back, so
        /// pickups start moving toward the hero.
        /// </summary>
        private void SimulateMagnet()
        {
            EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            EntityQuery attractorQuery = entityManager.CreateEntityQuery(typeof(AttractorComponent));
            // The Temp array is disposed at the end of the method.
            NativeArray<Entity> attractors = attractorQuery.ToEntityArray(Allocator.Temp);
            foreach (Entity entity in attractors)
            {
                var attractor = entityManager.GetComponentData<AttractorComponent>(entity);
                attractor.attracted = true;
                entityManager.SetComponentData(entity, attractor);
                var physicMass = entityManager.GetComponentData<PhysicsMass>(entity);
                physicMass.InverseMass = 0;
                physicMass.InverseInertia = 0;
                Debug.Log($"iskinematic {physicMass.IsKinematic}");
            }
            attractors.Dispose();
        }

        /// <summary>
        /// Adds a Burn status (duration 3, value 3) to every moving unit that has a status buffer
        /// and no Burn yet. A unit that already burns is left as it is.
        /// </summary>
        void BurnAll()
        {
            Debug.Log($"BurnAll!");
            EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            EntityQuery query = entityManager.CreateEntityQuery(typeof(UnitMoveComponent), typeof(StatusEffectComponent));
            NativeArray<Entity> allEnemies = query.ToEntityArray(Allocator.Temp);

            foreach (var enemy in allEnemies)
            {
                var buffer = entityManager.GetBuffer<StatusEffectComponent>(enemy);
                int foundIndex = -1;
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i].statusID == StatusEffectID.Burn)
                    {
                        foundIndex = i;
                        break;
                    }
                }
            
                if (foundIndex == -1)
                {
                    buffer.Add(new StatusEffectComponent
                    {
                        statusID = StatusEffectID.Burn,
                        duration = 3,
                        value = 3
                    });
                }
            }

        }
        
        /// <summary>
        /// Sets the die flag on every UnitMoveComponent entity and writes it back. Bosses are
        /// skipped when killBoss is false.
        /// </summary>
        public void KillAll( bool killBoss = true, bool killBreakable = false)
        {
            EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            EntityQuery query = entityManager.CreateEntityQuery(typeof(UnitMoveComponent));
            NativeArray<Entity> allEnemies = query.ToEntityArray(Allocator.Temp);
            foreach (var enemy in allEnemies)
            {
                UnitMoveComponent comp = entityManager.GetComponentData<UnitMoveComponent>(enemy);
                if (!comp.isBoss || killBoss)
                {
                    comp.die = true;
                    entityManager.SetComponentData(enemy, comp);
                }
            }
            Debug.Log($"KillALL!");
        }
        #endregion
        #region Utils

        /// <summary>
        /// Returns the hero's camera tracking position, or the origin when there is no hero.
        /// </summary>
        public Vector3 GetTargetPosition()
        {
            if (_hero == null)
            {
                return Vector3.zero;
            }

            return _hero.CameraTrackingPosition();
        }

        /// <summary>
        /// Moves the hero directly. Both setters assume a hero is loaded.
        /// </summary>
        public void SetTargetPosition(Vector3 pos)
        {
            _hero.transform.position = pos;
        }

        public void SetTargetRotation(Quaternion rotation)
        {
            _hero.transform.rotation = rotation;
        }

        public Unity.Mathematics.float3 TargetPosition3
        {
            get
            {
                if (_hero != null )
                {
                    return _hero.CameraTrackingPosition();
                }
                else
                {
                    return float3.zero;
                }
            }
        }

        /// <summary>
        /// With no hero, the zero Vector3 converts implicitly to float3.zero.
        /// </summary>
        public float3 GetTargetForward()
        {
            if (_hero == null)
            {
                return Vector3.zero;
            }

            return _hero.CameraTrackingForward();
        }
        
        /// <summary>
        /// The aim direction is the same as the hero's camera tracking forward.
        /// </summary>
        public float3 GetTargetAimDir()
        {
            return GetTargetForward();
        }

        public Quaternion GetTargetQuaterion()
        {
            if (_hero == null)
            {
                return Quaternion.identity;
            }

            return _hero.CameraTrackingRotation();
        }
        /// <summary>
        /// Freezes time and raises OnPauseGame without touching the state machine. Update's pause
        /// path enters the pause state first and calls this from the callback.
        /// </summary>
        public void PauseGame()
        {
            Time.timeScale = 0;
            isPaused = true;
            OnPauseGame?.Invoke();
            
        }

        /// <summary>
        /// Restores time to the multiplier (1 × multiplier) and clears the paused flag.
        /// </summary>
        void UnpauseGameInner()
        {
            Time.timeScale = 1 * timescaleMultiplier;
            isPaused = false;
        }
        /// <summary>
        /// Returns the in-run machine to NORMAL. Time resumes and OnUnpauseGame is raised only once
        /// that change completes.
        /// </summary>
        public void UnpauseGame()
        {
            gameStateMachine.ChangeState(gameStateMachine.stateNormal, () =>
            {
                UnpauseGameInner();
                OnUnpauseGame?.Invoke();
            });
        }

        /// <summary>
        /// Setting this while running applies at once: 0.5 gives Time.timeScale 0.5. While paused,
        /// time stays at 0 and the new value applies on unpause.
        /// </summary>
        public float TimescaleMultiplier
        {
            get => timescaleMultiplier;
            set
            {
                timescaleMultiplier = value;
                Time.timeScale = (isPaused) ? 0 : 1 * timescaleMultiplier;
            }
        }
        public bool IsCharacterSelected => DataManager.Instance.SelectedCharacter != null;
        public bool IsGameEnded
        {
            get => false;
        }

        /// <summary>
        /// Set by the FinalBossDie game event, and cleared at run start and whenever a new floor
        /// loads.
        /// </summary>
        private bool _isFinalBossDie = false;
        public bool IsFinalBossDie => _isFinalBossDie;
        #endregion
        #region IStageController
        
        public void AddDamage(float damage, int hits)
        {
            characterManager.AddDamage(damage);
        }

        /// <summary>
        /// Passes along whether the hero is stationary so the tracker can count such kills.
        /// </summary>
        public void IncreaseKillCount(int c)
        {
            _statisticTracker.AddKillCount(c, characterManager.IsStationary);
        }

        public void IncreaseEliteKillCount(int c)
        {
        }

        public void SpawnBossChest(Vector3 location)
        {
        }
        public GameLevel CurrentGameLevel => GameLevel.Level0;
        public float ElapsedTime => elapsedTime;
        public float RunTime => runTime;
        /// <summary>
        /// Ends the run when the level index reaches standardFloorCount − 1, or when isFinalVictory
        /// is passed, and no final victory has happened yet. Otherwise it enters stage clear. With
        /// 20 floors, CurrentLevel 19 counts as final. Once _isFinalVictory is set, later calls
        /// take the stage-clear branch.
        /// </summary>
        public void ProceedToVictory(bool isFinalVictory = false)
        {
            if ((levelManager.CurrentLevel >= _gameConfig.standardFloorCount -1 ||  isFinalVictory)&& !_isFinalVictory)
            {
                _isFinalVictory = true;
                // The hero is made permanently immune before the victory sequence, so nothing can
                // kill it during the pickup pull.
                if (_hero)
                    _hero.PermanentImmunity = true;

                OnFinalVictory?.Invoke();
                // Pulls pickups for 0.2 s, then up to 1 s more, before entering the victory state.
                // The state is forced if ChangeState refuses it.
                StartCoroutine(AttractPickUpRoutine(1f, 0.2f, ()=>
                {
                    if (!FSM.GameStateMachine.Instance.ChangeState(FSM.GameStateMachine.Instance.victoryState))
                    {
                        FSM.GameStateMachine.Instance.ForceChangeState(FSM.GameStateMachine.Instance.victoryState);
                    }
                }));
            }
            else
            {
                // If the normal transition to stage clear is refused, it is forced.
                if (!FSM.GameStateMachine.Instance.ChangeState(FSM.GameStateMachine.Instance.stageVictoryStage))
                {
                    FSM.GameStateMachine.Instance.ForceChangeState(FSM.GameStateMachine.Instance.stageVictoryStage);
                }
            }
        }
        #endregion

        /// <summary>
        /// True only in STAGECLEAR, END or VICTORY.
        /// </summary>
        public bool IsStageClearing => gameStateMachine.IsState(NORDEVEX.FSM.StateID.STAGECLEAR) ||
                                       gameStateMachine.IsState(NORDEVEX.FSM.StateID.END) ||
                                       gameStateMachine.IsState(NORDEVEX.FSM.StateID.VICTORY);
        /// <summary>
        /// Set once per run by ProceedToVictory and cleared by OnRunStart.
        /// </summary>
        bool _isFinalVictory = false;

        public bool IsEndOfLevelState => gameStateMachine.IsState(NORDEVEX.FSM.StateID.END);
        public float DamageNumberScale => _damageNumberScale.Value;
        public bool ShouldShowHUD => _shouldShowHUD;
        /// <summary>
        /// Loads the next level index with transitions and reports the floor clear to the unlock
        /// system. With CurrentLevel 2, index 3 loads and the event carries value 4. The difficulty
        /// is sent as its raw enum value here, without the +1 that RecordRunData adds.
        /// </summary>
        public void ProceedToNextLevel()
        {
            int nextFloor = levelManager.CurrentLevel + 1;
            ProceedToLevel(nextFloor, true);
            _unlockStatusProvider.ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.CharacterFloorClear,
                characterID = CurrentCharacterData.characterID,
                value = nextFloor + 1,
                difficultyID = (int)CurrentDifficultyModifier.difficultyID
            });
        }
        /// <summary>
        /// Goes through LOADING and then to NORMAL. Inside the NORMAL callback it loads and starts
        /// the level, snaps the camera to the hero, syncs weapons and hides the inventory.
        /// transition true plays out both the UI and Overlay layers; RestartRun passes false.
        /// </summary>
        void ProceedToLevel(int level, bool transition)
        {
            // The floor loads in the loading state, whose end ends the hero's immunity of the inventory.
            gameStateMachine.ChangeState(NORDEVEX.FSM.StateID.LOADING);
            gameStateMachine.ChangeState(gameStateMachine.stateNormal, () =>
            {
                // A boss beaten on an earlier floor doesn't end this one.
                _isFinalBossDie = false;
                levelManager.LoadLevel(level);
                // Zero damping lets the camera jump to the hero at the new spawn instead of
                // gliding from the previous floor.
                SetVirtualCameraDamping(0, 0, 0);
                UpdateTargetTransform(targetTransform);
                characterManager.SynchronizeWeapons();
                levelManager.StartLevel();
                uiInventoryManagement.Hide();
                
                MMGameEvent.Trigger("NextFloor");
                if (transition)
                {
                    _transitionManager.TransitionOut(TransitionLayerOrder.UI);
                    _transitionManager.TransitionOut(TransitionLayerOrder.Overlay);
                }

            });

        }

        /// <summary>
        /// Does nothing when the camera's body has no CinemachineTransposer. 0 makes the camera
        /// snap to its target, while larger values lag behind.
        /// </summary>
        public void SetVirtualCameraDamping(float xDamping, float yDamping, float zDamping)
        {
            CinemachineTransposer tp =
                _trackingCamera.GetCinemachineComponent<CinemachineTransposer>();
            if (tp == null)
                return;
            tp.m_XDamping = xDamping;
            tp.m_YDamping = yDamping;
            tp.m_ZDamping = zDamping;
        }

        /// <summary>
        /// Only FinalBossDie is handled; other game event names are ignored.
        /// </summary>
        public void OnMMEvent(MMGameEvent eventType)
        {
            if (eventType.EventName == "FinalBossDie")
            {
                _isFinalBossDie = true;
            }
        }
        /// <summary>
        /// Raises the SetButtonsVictoryInteractable game event for its listeners.
        /// </summary>
        private void SetButtonVictoryInteractable()
        {
            MMGameEvent.Trigger("SetButtonsVictoryInteractable");
        }

        /// <summary>
        /// Opens settings, stops the main menu hover animation and tells OnUISetting listeners that
        /// settings are open.
        /// </summary>
        public void ShowUISettings()
        {
            uiSettings.ShowSelf();
            eventOnMainMenuHoverAnimation?.Invoke(false);
            OnUISetting?.Invoke(true);
        }

        /// <summary>
        /// Closes settings and restores the hover animation. In InGame or StartArea it forces the
        /// in-run machine back to PAUSE, whatever its current state.
        /// </summary>
        public void HideUISettings()
        {
            uiSettings.HideSelf();
            eventOnMainMenuHoverAnimation?.Invoke(true);
            OnUISetting?.Invoke(false);
            if(CurrentMasterGameState == NORDEVEX.FSM.MasterGameState.InGame || CurrentMasterGameState == NORDEVEX.FSM.MasterGameState.StartArea)
                gameStateMachine.ForceChangeState(gameStateMachine.statePause);

        }

        /// <summary>
        /// The enum value serves both as Unity's quality level index and as the stored "Graphics"
        /// preference. VFX quality follows the graphic quality, and listeners are notified only
        /// while InGame.
        /// </summary>
        public void SetGraphicQuality(GraphicQuality quality, bool updatePlayerPref = true)
        {
            if(updatePlayerPref)
                PlayerPrefs.SetInt("Graphics", (int)quality);
            QualitySettings.SetQualityLevel ((int)quality);
            _currentGraphicQuality = quality;
            SetVfxQuality(quality);
            if(CurrentMasterGameState != NORDEVEX.FSM.MasterGameState.InGame) return;
            eventGraphicQualityChanged?.Invoke();
        }

        public int GetCurrentGraphicQuality()
        {
            return (int)CurrentGraphicQuality;
        }

        public void SetVfxQuality(GraphicQuality quality)
        {
            // Any quality below Normal (the medium level) uses low VFX; Normal and above use high.
            _currentVfxQuality = (quality < GraphicQuality.Normal) ? VfxQuality.Low : VfxQuality.High;
        }

        public bool IsVfxHighQuality()
        {
            return CurrentVfxQuality == VfxQuality.High;
        }

        /// <summary>
        /// Saves every scale change to PlayerPrefs right away, so it is restored at the next
        /// launch.
        /// </summary>
        public void OnDamageNumberScaleChange(float value)
        {
            PlayerPrefs.SetFloat("DamageNumberScale", value);
            PlayerPrefs.Save();
        }
    }
}
