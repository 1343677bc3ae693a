using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using BackendService;
using DG.Tweening;
using Rewired;
using Sirenix.Utilities;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using VContainer;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using MoreMountains.Feedbacks;

namespace NORDEVEX
{
  /// <summary>
  /// Awake stores the first instance in the static Instance field and leaves it unchanged for any
  /// later instance. Other systems read the hero's stats and weapon state through the interfaces
  /// listed here, and most of them route to the private fields grouped at the end of the class.
  /// </summary>
  public class CharacterManager : MonoBehaviour
  , IHeroSystemStat
  , ICharacterStatProvider
  , ICharacterActor
  , IHeroMovementProvider
  , IWeaponStatProvider
  , IWeaponPlayerManager
  , IProximityProvider
  , ICharacterControlModeProvider
  , IInputModeCombatManger
  ,IWaveGenenerationModifier
  {
    [SerializeField] private CharacterDataManifest characterDataManifest;
    [SerializeField] private InventoryItemManifest inventoryItemManifest;
    [SerializeField] private TagManifest tagManifest;
    [SerializeField] private CharacterStatScalingConfig statScalingConfig;
    [SerializeField] private ExperienceTable experienceTable;
    [SerializeField] private float gameoverDelay = 2.5f;

    [SerializeField]
    [ColorUsage(showAlpha: true, hdr: true)]
    private Color flickerColor;
    /// <summary>
    /// Passed with flickerColor to Hero.Initialize in InitializeCharacter. The Range attribute
    /// limits it to 0 to 5 in the inspector.
    /// </summary>
    [SerializeField] [Range(0f,5f)] private float immuneTotalTime;
    
    [Header("VFX Revive")]
    [SerializeField] private GameObject vfxRevivePrefab;
    [SerializeField] private GameObject vfxAlternateRevivePrefab;
    [SerializeField] private float vfxReviveDuration;
    [SerializeField] private float offsetYSpawnVFX;
    
    [SerializeField] private NORDEVEX.UI.InventoryGrid inventoryGrid;
    [SerializeField] private WeaponSplineShapeManifest weaponSplineShapeManifest;

    [SerializeField] private PassiveDataManifest passiveDataManifest;

    private EntityManager _entityManager;
    [SerializeField] private GameObject heroColliderEntityPrefab;
    /// <summary>
    /// Stays Entity.Null until InstantiateHeroCollider creates the entity once. After that, Update
    /// copies the hero position into its Translation every frame it runs.
    /// </summary>
    private Entity heroColliderEntity = Entity.Null;

    [SerializeField] private AnimationCurve immunityVFXAnimationCurve;

    [SerializeField] private AnimationCurve immunityFlickerAnimationCurve;
    
    /// <summary>
    /// SetupActions gives each entry its ID, injects it and runs Setup. The dash is fired through
    /// ActivateAction, and entries whose action implements IMovementUpdate also count toward
    /// movement tracking and IsStationary.
    /// </summary>
    [SerializeField] private List<CharacterActionDefinition> characterActions;

    [SerializeField] private MMFeedbacks feedbackHitEnemy;
    [SerializeField] private MMFeedbacks feedbackHeavyHitEnemy;
    [SerializeField] private MMFeedbacks feedbackOnGetHit;

    [Header("Variables")]
    [SerializeField] private IntVariable _aimingMode;
    [SerializeField] private IntVariable _cameraShake;

    public Transform WeaponContainerTransform => _weaponContainerTransform;
    public Transform WeaponSplineContainerTransform => weaponSplineContainerTransform;

    public ExperienceTable ExperienceTable => experienceTable;
    public TagBonusProvider TagBonusProvider => _tagBonusProvider;
    public DebuffManager DebuffManager => _debuffManager;
    public BuffManager BuffManager => _buffManager;
    public DPSTracker DPSTracker => _dpsTracker;
    /// <summary>
    /// Looked up with GetComponent on every access. It depends on weaponParentTransform, which is
    /// set only by InitializeCharacter or UpdateTargetTransform and cleared by HandleRunEnd.
    /// </summary>
    public Animator CharacterAnimator => weaponParentTransform.GetComponent<Animator>();
    public Transform CharacterTransform => weaponParentTransform;

    public CharacterDataManifest CharacterDataManifest => characterDataManifest;
    public CharacterData CharacterData => _characterData;
    /// <summary>
    /// Requires the perk flag set in RebuildStat and a non-zero gold-to-HP ratio in both
    /// components. GoldToHpRatio returns the zero vector when no scaling config is assigned, so
    /// without a config this is false.
    /// </summary>
    public bool CanPayHpToBuyItem => _canPayHpToBuyItem && GoldToHpRatio.x != 0 && GoldToHpRatio.y != 0;

    /// <summary>
    /// The float total of health lost on the floor is truncated by the cast, so 12.7 reads as 12.
    /// The setter overwrites the running total.
    /// </summary>
    public int TakeDamagedOnFloor
    {
      get { return (int)_takeDamaged; }
      set { _takeDamaged = value; }
    }

    /// <summary>
    /// The HP left after paying must stay at or above the config's floor. For example, with
    /// MaxHealth 30, price 10 and limit 15, the remaining 20 passes. Without a config, more than 1
    /// HP must remain.
    /// </summary>
    public bool CheckConditionPayHpToBuyItem(float buyPrice)
    {
      if (statScalingConfig != null)
      {
        return (MaxHealth - buyPrice) >= statScalingConfig.limitHealthWhenPayHpToBuyItem;
      }
      return (MaxHealth - buyPrice) > 1;
    }

    public float FractionGoldToHp => _fractionGoldToHp;

    /// <summary>
    /// Gates the share of gold that is turned into max HP in AddGold. The non-zero ratio checks
    /// keep GetNumberHpConvertFromGold from dividing by zero.
    /// </summary>
    private bool GainFractionGoldToMaxHp => FractionGoldToHp > 0 && GoldToHpRatio.x != 0 && GoldToHpRatio.y != 0;
    
    
    public Vector2 GoldToHpRatio
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.goldToHpRatio;
        }
        return new Vector2(0f, 0f);
      }
    }

    public bool AllWeaponUsesAttackSpeedOfTheSlowestWeapon => _allWeaponUsesAttackSpeedOfTheSlowestWeapon;

    public List<ItemPlayerBase> WeaponPlayers => _weaponPlayers;

    public bool HaveShield => _maxShield > 0;
    
    public float CurrentShieldValue => _currentShield;

    public float MaxShieldValue
    {
      set => _maxShield = value;
      get => _maxShield;
    }

    public bool SetShieldVFX { get; set; }
    
    public Character Character => weaponParentTransform.GetComponent<Character>();

    public bool IsHeroReviving
    {
      get => _isReviving;

      set => _isReviving = value;
    }

    private int WeaponCount => _instancedWeapons.Count;

    public event Action eventInventoryPointsUpdated;
    public event Action eventExperienceUpdated;
    public event Action eventCharacterLoaded;
    public event Action eventCharacterLevelUpdated;
    public event Action eventCharacterHealthUpdated;
    public event Action eventShieldUpdated;
    public event Action<int> eventCharacterLifeLeech;
    public event Action<HealthRestorationSource, int> eventCharacterHealed;
    public event Action<int> eventCharacterHealthReduced;
    public event Action eventCharacterRevived;
    public event Action<int> eventCharacterGoldUpdated;
    public event Action<int> eventCharacterMetaCurrencyUpdated;
    public event Action OnPlayFeedbackMetaCurrencyUpdated;
    public event Action eventCharacterDodged;
    public event Action eventCharacterDie;
    public event Action eventControlModeUpdated;
    
    public event Action<InstancedItem> eventWeaponLoaded;
    public event Action eventWeaponsCleared;
    public event Action<CharacterStat> eventCharacterStatUpdated;

    public void EmitEventHealthUpdated()
    {
      eventCharacterHealthUpdated?.Invoke();
    }

    public void EmitEventReviveUpdated()
    {
      eventCharacterRevived?.Invoke();
    }


    public float DodgeTime => _dodgeTime;
    public int DodgeCountPerFloor => _dodgeCountPerFloor;
    public bool IsMovementLocked
    {
      get => _isMovementLocked;
      set => _isMovementLocked = value;
    }

    public bool IsActionLocked
    {
      get => _isActionLocked;
      set => _isActionLocked = value;
    }

    public bool StopInput => UIGetInputRewired.Instance != null && UIGetInputRewired.Instance.StopInput;

    public bool IsCharacterInitialized => _characterInitialized;

    /// <summary>
    /// The setter only stores the mode. The switch has no effect beyond an empty TWIN_STICK case.
    /// </summary>
    public GameControlState InputMode
    {
      get => _inputMode;
      set
      {
        _inputMode = value;
        switch (_inputMode)
        {
          case GameControlState.TWIN_STICK:
            break;
        }
      }
    }

    /// <summary>
    /// The normalized copy is cached so that CurrentAimingTarget can test for a released stick.
    /// Unity's normalized returns zero for a zero vector.
    /// </summary>
    public Vector2 GamepadAimAxis
    {
      get => _gamepadAimAxis;
      set
      {
        _gamepadAimAxis = value;
        _gamepadAimAxisNormalized = _gamepadAimAxis.normalized;
      }
    }

    /// <summary>
    /// Twin-stick mode with a deflected stick offsets the hero position by the raw stick vector,
    /// rotated by the negated camera offset around Y. The stick's magnitude becomes the distance,
    /// and for axis (1,0) with an offset of 90 the point lands one unit along world +Z. With the
    /// stick released, or when a joystick was the last controller outside twin-stick mode, the
    /// point sits one unit ahead of the hero's facing. Any other case uses HeroMovement's look
    /// target.
    /// </summary>
    public Vector3 CurrentAimingTarget
    {
      get
      {
        if (_inputMode == GameControlState.TWIN_STICK)
        {
          if (_gamepadAimAxisNormalized != Vector2.zero)
          {
            var x = _gamepadAimAxis.x;
            var y = _gamepadAimAxis.y;
            var vec = Vector3.zero;
            vec += Vector3.forward * y;
            vec += Vector3.right * x;
            var offset = _heroMovement.GetDirectionOffset();
            vec = Quaternion.Euler(0f, -offset, 0f) * vec;
            return (_heroMovement.transform.position + vec).ToPinnedY();
          }

          var tf = _heroMovement.transform;
          return (tf.position + tf.forward).ToPinnedY();
        }

        if (UIGetInputRewired.Instance.LastActiveControllerType() == ControllerType.Joystick)
        {
          var tf = _heroMovement.transform;
          return (tf.position + tf.forward).ToPinnedY();
        }

        return _heroMovement.GetCurrentLookTargetWorldPosition();
      }
    }

    /// <summary>
    /// Redirects every lookup that goes through weaponParentTransform, such as Character,
    /// CharacterAnimator, hit flashes and death handling, to the given transform.
    /// </summary>
    public void UpdateTargetTransform(Transform tf)
    {
      weaponParentTransform = tf;
    }


    public CharacterStatScalingConfig StatScalingConfig => statScalingConfig;
    #region Unity Messages

    /// <summary>
    /// The order matters. The game manager must be found before its GameConfig is read, and the
    /// services resolved from CoreLifetimeScope.SharedContainer must already be registered when
    /// this runs. The subscriptions below connect every run, floor and stat event to this
    /// component.
    /// </summary>
    private void Awake()
    {
      if (Instance == null)
      {
        Instance = this;
      }

      _tagBonusProvider = new TagBonusProvider(tagManifest);
      gameManager = FindObjectOfType<TAGameManager>();
      collectorManager = FindObjectOfType<CollectorManager>();
      _gameConfig = gameManager.GameConfig;

      random = URandom.CreateSeeded();
      // Overwrites the serialized field with the manifest loaded from Resources.
      weaponSplineShapeManifest =
          Resources.Load<WeaponSplineShapeManifest>("Manifests/WeaponSplineShapeManifest");

      _dpsTracker = GetComponent<DPSTracker>();
      _lifeStealTracker = GetComponent<LifeStealTracker>();
      _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

      attractDistanceBase = _gameConfig.attractDistanceBase;
      // Created as a root object that is not parented to the hero. Spline-based weapons reach it
      // through GetWeaponSplineContainer.
      weaponSplineContainerTransform = new GameObject("WeaponSplineContainer").transform;
      // Any change to the inventory grid triggers a full stat rebuild.
      inventoryGrid.OnGridUpdated += RebuildStat;
      // Registering UpdateHealth here clamps health to MaxHealth each time the health event fires,
      // including the events raised from the Health setter and from RebuildStat.
      eventCharacterHealthUpdated += UpdateHealth;
      eventCharacterLifeLeech += BonusGoldLifeLeech;
      eventCharacterDodged += UpdateDodge;
      eventCharacterHealed += ReportCharacterHealedToCollector;
      eventCharacterHealthReduced += ReportCharacterDamagedToCollector;
      eventCharacterGoldUpdated += ReportCharacterGoldToCollector;
      eventCharacterLifeLeech += ReportCharacterLifestealToCollector;

      _damageNumberProvider = CoreLifetimeScope.SharedContainer.Resolve<IDamageNumberProvider>();
      _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
      _stageController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
      _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
      _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
      _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
      _impactSpawner = CoreLifetimeScope.SharedContainer.Resolve<IImpactSpawner>();
      _markedEnemyManager = CoreLifetimeScope.SharedContainer.Resolve<IMarkedEnemyManager>();
      _bonusPowerUpRuntimeProvider =
          CoreLifetimeScope.SharedContainer.Resolve<IBonusPowerUpRuntimeProvider>();

      _dpsTracker.eventEliteKilled += HandleEliteKilled;

      _levelSpawner.eventLoadLevel += HandleLoadLevel;
      _levelSpawner.eventStartLevel += HandleStartLevel;
      _levelSpawner.eventEndLevel += HandleEndLevel;
      gameManager.OnCharacterLoaded += HandleCharacterLoaded;
      gameManager.OnRunStart += HandleRunStart;
      gameManager.OnRunEnd += HandleRunEnd;
      gameManager.OnFinalVictory += HandleFinalVictory;

      // _characterInitialized is still false at this point, so this call only empties the landmark
      // list.
      CreateLevelLandmark();

      // Entering LOADING tears down all weapon players. Entering NARRATION or INVENTORY makes the
      // hero permanently immune, and only leaving LOADING turns that off again. These handlers
      // dereference _hero, which InitializeCharacter sets.
      GameStateMachine.Instance.onStateEnter += (stateID) =>
      {
        if (stateID == StateID.LOADING)
        {
          ClearWeaponPlayers();
        }

        if (stateID == StateID.NARRATION || stateID == StateID.INVENTORY)
        {
          _hero.PermanentImmunity = true;
        }
      };

      GameStateMachine.Instance.onStateExit += (fromStateID, stateID) =>
      {
        if (fromStateID == StateID.LOADING)
        {
          _hero.PermanentImmunity = false;
        }
      };

      _aimingMode.Changed.Register(OnAimingModeChange);
      if (PlayerPrefs.HasKey("AimingMode"))
      {
        // The modulo keeps a stored value inside the enum's range. With N modes, a saved value of
        // N+1 maps to mode 1.
        var index = PlayerPrefs.GetInt("AimingMode") %  Enum.GetValues(typeof(CharacterControlMode)).Length;
        _controlMode = (CharacterControlMode) index;
        _aimingMode.Value = index;
      }
      else
      {
        // With no saved preference, the default is PER_FRAME_SMOOTHER_MODE. In that mode the
        // proximity queries apply no facing filter.
        _controlMode = CharacterControlMode.PER_FRAME_SMOOTHER_MODE;
        _aimingMode.Value = (int)_controlMode;
      }
      
      _cameraShake.Changed.Register(OnCameraShakeChange);
      if (PlayerPrefs.HasKey("CameraShake"))
      {
        var value = PlayerPrefs.GetInt("CameraShake");
        _cameraShake.Value = value;
      }
      else
      {
        // 1 enables camera shake. Shake and ShakeSingle do nothing while the value is below 1.
        _cameraShake.Value  = (int)1;
      }
    }

    /// <summary>
    /// Raised through eventCharacterDodged from AddDamage. It counts dodges for the floor, records
    /// the time of the latest dodge, lets every item behaviour routine react, and reports one DODGE
    /// event.
    /// </summary>
    private void UpdateDodge()
    {
      _dodgeCountPerFloor++;
      _dodgeTime = Time.time;
      foreach (var item in inventoryGrid.AllInstancedItems())
      {
        if (item.ItemData.behaviourRoutines != null && item.ItemData.behaviourRoutines.Count > 0)
        {
          foreach (var behaviorRoutine in item.ItemData.behaviourRoutines)
          {
            behaviorRoutine.OnDodge(this, this, item);
          }
        }
      }
      
      collectorManager.ProcessEvent(new CollectorEvent
      {
        eventType = CollectorEventType.DODGE,
        value = 1
      });
    }

    /// <summary>
    /// Receives the elite kill count from DPSTracker and forwards it to every behaviour routine of
    /// every inventory item.
    /// </summary>
    private void HandleEliteKilled(int count)
    {
      foreach (var item in inventoryGrid.AllInstancedItems())
      {
        if (item.ItemData.behaviourRoutines != null && item.ItemData.behaviourRoutines.Count > 0)
        {
          foreach (var behaviorRoutine in item.ItemData.behaviourRoutines)
          {
            behaviorRoutine.OnEliteKilled(this, this, item, count);
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds run state from the character data. Stats come from data.stat.Clone(), with the
    /// runtime bonus provider attached. GIVE_POWERUPS_EVERY_FLOOR perks go into _stackedBonuses so
    /// that each RebuildStat applies them again. DECREASE_POWERUPS_AMOUNT perks go into the stat
    /// mod that AddPowerup receives for stacked and item power-ups.
    /// </summary>
    private void InitCharacterData(CharacterData data)
    {
      _tagBonusProvider.Clear();
      _characterStat = data.stat.Clone();
      _characterStat.SetBonusProvider(_bonusPowerUpRuntimeProvider);
      _characterStatMod = new CharacterStatMod();

      _stackedBonuses.Clear();
      _temporalPowerups.Clear();

      foreach (var perk in data.perks)
      {
        if (perk.perkType == CharacterPerk.PerkType.GIVE_POWERUPS_EVERY_FLOOR)
        {
          _stackedBonuses.Add(new Powerup
          {
            powerupStatID = perk.powerupStatID, value = perk.value
          });
        }

        if (perk.perkType == CharacterPerk.PerkType.DECREASE_POWERUPS_AMOUNT)
        {
          _characterStatMod.Add(perk.powerupStatID, perk.value);
        }
      }

      // The null hook skips the item-dependent step, because items are only considered by
      // RebuildStat.
      PostProcessCharacterStat(_characterStat, data, null);

      // Comes after post-processing because MaxHealth reads the stat block that post-processing
      // changes. At this point MaxHealth still includes whatever _bonusHealth held.
      health = MaxHealth;
      _bonusHealth = 0;
      _attackNullifyCount = 0;
      _heroInvulnerableTimer = 0f;
      experience = 0;
      characterLevel = 1;
      gold = _characterStat.goldStart;
      metaCurrencyInRun = 0;
      _isHeroDead = false;
    }

    /// <summary>
    /// Needs TAGameManager.CurrentCharacterData and HeroTransform to be ready. It caches the hero
    /// components that weapons, movement and death handling use, and it reuses a child named
    /// WeaponContainer or creates one under the hero. The container is reset to a local identity
    /// pose so that weapons instantiated under it start at the hero.
    /// </summary>
    private void InitializeCharacter()
    {
      _characterData = TAGameManager.Instance.CurrentCharacterData;
      InitCharacterData(_characterData);
      weaponParentTransform = gameManager.HeroTransform;
      _heroMovement = weaponParentTransform.GetComponent<HeroMovement>();
      _mountingManager = weaponParentTransform.GetComponent<MountingManager>();
      _anchoringManager = weaponParentTransform.GetComponent<AnchoringManager>();

      _hero = weaponParentTransform.GetComponent<Hero>();
      _hero.SetImmunityAnimationCurve = immunityVFXAnimationCurve;
      _hero.SetImmunityFlickerAnimationCurve = immunityFlickerAnimationCurve;
      _hero.Initialize(immuneTotalTime, flickerColor);
      if (_hero.transform.Find("WeaponContainer"))
      {
        _weaponContainerTransform = _hero.transform.Find("WeaponContainer");
      }
      else
      {
        var obj = new GameObject("WeaponContainer");
        _weaponContainerTransform = obj.transform;
        _weaponContainerTransform.SetParent(weaponParentTransform);
      }
      _weaponContainerTransform.localPosition = Vector3.zero;
      _weaponContainerTransform.localRotation = Quaternion.identity;

      //Stat
      _heroMovement.OnMovement += OnCharacterMovement;
      // Movement from these actions also counts as moving on the floor for the RUN_NO_MOVE check.
      foreach (var action in characterActions)
      {
        if (action.action is IMovementUpdate movementUpdate)
        {
          movementUpdate.OnMovement += OnCharacterMovement;
        }
      }

      eventCharacterLoaded?.Invoke();
    }

    /// <summary>
    /// Gold below 10 when a level starts reports RUN_LOW_GOLD. The per-floor counters are then
    /// zeroed, and both end-level guards are re-armed so the next HandleEndLevel and
    /// SendEndLevelCollectorEvents run once more.
    /// </summary>
    private void HandleStartLevel()
    {
      if (gold < 10)
      {
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.RUN_LOW_GOLD,
          value = 1
        });
      }

      _takeDamaged = 0;
      _dodgeCountPerFloor = 0;
      _handledEndLevel = false;
      _sentCollectorEndLevelEvent = false;
      HandleInstancedItemRoutineOnLevelStart();
    }

    /// <summary>
    /// Victory sends the end-of-floor collector events. The _sentCollectorEndLevelEvent guard keeps
    /// them from being sent twice if HandleEndLevel also runs.
    /// </summary>
    private void HandleFinalVictory()
    {
      SendEndLevelCollectorEvents();
    }

    /// <summary>
    /// Runs once per floor, guarded by _handledEndLevel. It scores the no-damage streak and resets
    /// per-floor counters, and it decays or clears overheal before item routines see OnLevelEnd.
    /// </summary>
    public void HandleEndLevel()
    {
      if (_handledEndLevel)
      {
        return;
      }

      _handledEndLevel = true;

      SendEndLevelCollectorEvents();
      // _heroHurt is set only when damage reached health and the hero survived. A hit on this
      // floor resets the streak to 0. A clean floor extends the streak and reports its new length,
      // so three clean floors in a row report 1, 2 and then 3.
      if (_heroHurt)
      {
        countFloorTakeNoDamage = 0;
      }
      else
      {
        countFloorTakeNoDamage++;
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.RUN_NO_DMG_FLOOR,
          value = countFloorTakeNoDamage
        });
      }

      _damageTakenInFloor = 0f;

      _levedUpCount = 0;
      _movedOnFloor = false;
      _hasDashedOnFloor = false;
      _dodgeCountPerFloor = 0;
      _takeDamaged = 0;

      // With the overheal behaviour, the stored overheal is multiplied by the perk value, so 40
      // with a value of 0.5 becomes 20. Without that behaviour, overheal is cleared every floor.
      if (_characterData.HasOverhealBehavior)
      {
        var perk = _characterData.perks.Find(x => x.perkType == CharacterPerk.PerkType.DECREASE_OVERHEAL_EVERY_FLOOR);
        _overheal *= perk.value;
      }
      else
      {
        _overheal = 0f;
      }

      // Item routines may depend on the floor, so the cached healing multipliers are dropped and
      // rebuilt on the next heal.
      _healingEffects.Clear();

      _heroHurt = false;

      foreach (var item in inventoryGrid.AllInstancedItems())
      {
        if (item.ItemData.behaviourRoutines != null && item.ItemData.behaviourRoutines.Count > 0)
        {
          foreach (var behaviorRoutine in item.ItemData.behaviourRoutines)
          {
            behaviorRoutine.OnLevelEnd(item);
          }
        }
      }
    }
    
    /// <summary>
    /// Guarded by _sentCollectorEndLevelEvent so that either caller reports each floor only once.
    /// Each check below emits a value of 1 when the floor met its condition.
    /// </summary>
    private void SendEndLevelCollectorEvents()
    {
      if (_sentCollectorEndLevelEvent)
      {
        return;
      }

      _sentCollectorEndLevelEvent = true;
      Debug.Log("SendEndLevelCollectorEvents " + _levelSpawner.CurrentLevel);

      // _damageTakenInFloor is filled by ReportCharacterDamagedToCollector from the pre-shield
      // damage in AddDamage, so a hit fully absorbed by the shield still counts as damage here.
      if (_damageTakenInFloor <= Mathf.Epsilon)
      {
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.RUN_NO_DMG_STAGE,
          value = 1
        });
      }

      if (!_movedOnFloor)
      {
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.RUN_NO_MOVE,
          value = 1
        });
      }

      if (!_hasDashedOnFloor)
      {
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.RUN_NO_DASH,
          value = 1
        });
      }

      if (_levedUpCount == 0)
      {
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.RUN_NO_LEVELUP,
          value = 1
        });
      }

      // Compares against half of the current MaxHealth. With MaxHealth 50, a health of 24.9
      // reports RUN_HALF_HP.
      if (health < (MaxHealth / 2f))
      {
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.RUN_HALF_HP,
          value = 1
        });
      }
    }

    /// <summary>
    /// Runs when a level loads, before HandleStartLevel. It applies the per-floor heal, refills
    /// attack nullification, ages temporary power-ups and reads the level's experience multiplier.
    /// </summary>
    private void HandleLoadLevel()
    {
      //Our specific solution for increasing health and stats at the beginning of each level
      if (_characterStat != null && _characterStat.healthGainPerFloor > 0f)
      {
        // The FLOOR_BONUS source keeps this heal out of the RUN_RECOVER_LOST report in
        // RestoreHealthpoint.
        RestoreHealthpoint(_characterStat.healthGainPerFloor, false, false, HealthRestorationSource.FLOOR_BONUS);
      }
      bool isRevive = false;
      if (_characterStat != null && _characterStat.vitalityGainPerFloor > 0f)
      {
        // Each floor permanently stacks another HealHP bonus, so a gain of 2 adds up to 6 after
        // three floors. A rebuild is needed for MaxHealth to include it.
        _stackedBonuses.Add(new Powerup
        {
          powerupStatID = PowerUpStatID.HealHP,
          value = _characterStat.vitalityGainPerFloor
        });

        isRevive = true;
      }

      if (_characterStat != null)
      {
        _attackNullifyCount = _characterStat.attackNullifyCount;
      }
      
      // Durations count floors. The loop walks backwards so that RemoveAt does not skip entries.
      // An entry with duration 1 or less is removed, and one with duration 3 is stored back at the
      // same index as 2.
      for (var i = _temporalPowerups.Count - 1; i >= 0; i--)
      {
        if (_temporalPowerups[i].duration <= 1)
        {
          _temporalPowerups.RemoveAt(i);
        }
        else
        {
          var tempPowerup = _temporalPowerups[i];
          tempPowerup.duration--;
          _temporalPowerups[i] = tempPowerup;
        }
      }
      if (isRevive)
      {
        RebuildStat();
      }

      // Multiplies every experience gain in AddExperience for the rest of this level.
      _levelExpModifier = _levelSpawner.CurrentLevelData.expMultiplier;
      Debug.Log("_levelExpModifier = " + _levelExpModifier + " lvl " + _levelSpawner.CurrentLevel);
    }

    /// <summary>
    /// Recomputes _characterStat from the character's base stat. Stacked bonuses come first, then
    /// each placed item's power-ups, then tag bonuses, and then PostProcessCharacterStat with the
    /// item-dependent hook. After that it refreshes the runtime bonus table, hero scale, per-floor
    /// effects, the gold and HP perk values and the shield, and raises the health and stat events.
    /// </summary>
    public void RebuildStat()
    {
      _characterStat.CopyStats(_characterData.stat);

      foreach (var powerup in _stackedBonuses)
      {
        _characterStat.AddPowerup(powerup, _characterStatMod);
      }

      _healingEffects.Clear();
      var effectEveryFloorTypeNew = new List<EffectEveryFloorType>();

      // GetRealCharacterStat sets isNotRebuildShield so that a recompute keeps the current shield
      // value and its maximum.
      if (!isNotRebuildShield)
      {
        _currentShield = 0;
      }

      // The runtime resolver registrations, the kill-by-status flag and the cache of live
      // character-stat resolvers are all rebuilt from the placed items below.
      CheckKillCountByStatus = false;
      _bonusPowerUpRuntimeProvider.DynamicResolverRunTime.Clear();
      _resolverCacheMCSD.Clear();

      if (!isNotRebuildShield)
      {
        MaxShieldValue = 0;
      }

      foreach (var gridPlacedItem in inventoryGrid.AllPlacedItems())
      {
        inventoryGrid.GetItemPowerUps(gridPlacedItem.InstancedItem, out var instanceItemPowerUps,
          out var dynamicPowerUps, out var itemPowerUps);

        gridPlacedItem.InstancedItem.DynamicPowerUps = dynamicPowerUps;
        var prevRarity = gridPlacedItem.InstancedItem.Rarity;
        // An item carrying a DynamicUpTierResolver gets a tier modifier derived from its base
        // rarity, and every other item gets 0. That can change the item's Rarity, which is checked
        // below.
        var indexDynamicUpTier = gridPlacedItem.InstancedItem.DynamicPowerUps
            .Find(dyn => dyn.dynamicPowerUpResolver is DynamicUpTierResolver);
        var dynamicUpTier = indexDynamicUpTier.dynamicPowerUpResolver as DynamicUpTierResolver;
        if (dynamicUpTier != null)
        {
          var modifier = dynamicUpTier.GetModifier(gridPlacedItem.InstancedItem.BaseRarity);
          gridPlacedItem.InstancedItem.TierModifier = modifier;
        }
        else
        {
          gridPlacedItem.InstancedItem.TierModifier = 0;
        }

        // Sorts each dynamic power-up. Kill-by-status resolvers turn on status kill tracking in
        // UpdateKillStatistic. Runtime resolvers go to the bonus provider. Resolvers that modify
        // the character stat dynamically are cached for ResolveDynamic to add live.
        foreach (var dynamicPowerup in gridPlacedItem.InstancedItem.DynamicPowerUps)
        {
          if (dynamicPowerup.dynamicPowerUpResolver is DynamicKillCountWithStatus)
          {
            CheckKillCountByStatus = true;
          }

          if (dynamicPowerup.dynamicPowerUpResolver.resolverRuntime)
          {
            _bonusPowerUpRuntimeProvider.DynamicResolverRunTime.Add(gridPlacedItem.InstancedItem,
              dynamicPowerup.dynamicPowerUpResolver);
          }

          if (dynamicPowerup.dynamicPowerUpResolver.ModifyCharacterStat &&
              dynamicPowerup.dynamicPowerUpResolver.ModifyCharacterStatDynamically)
          {
            _resolverCacheMCSD.Add(dynamicPowerup);
          }
        }

        //refresh tier and weapon stat column if changed
        if (prevRarity != gridPlacedItem.InstancedItem.Rarity)
        {
          inventoryGrid.RefreshPlacedItem(gridPlacedItem);
        }

        // The item data's own power-ups join the grid-derived list. RGUtility.MergePowerUps then
        // merges the list, and the result is applied to the stat.
        itemPowerUps.AddRange(gridPlacedItem.ItemData.powerups);

        var mergedItemPowerUps = RGUtility.MergePowerUps(itemPowerUps);

        inventoryGrid.GetEffectEveryFloor(gridPlacedItem.InstancedItem, out var effectEveryFloorTypes);

        foreach (var effectType in effectEveryFloorTypes)
        {
          // The list has no duplicates, so an effect granted by several items is enabled only once
          // in ProcessEffectEveryFloor.
          if (!effectEveryFloorTypeNew.Contains(effectType))
          {
            effectEveryFloorTypeNew.Add(effectType);
          }
        }

        foreach (var itemPowerUp in mergedItemPowerUps)
        {
          _characterStat.AddPowerup(itemPowerUp, _characterStatMod);
        }
      }

      _tagBonusProvider.UpdateBonus(inventoryGrid.AllInstancedItems());
      _tagBonusProvider.ApplyBonus(_characterData, _characterStat, _characterStatMod, out var bonusRealCount);
      collectorManager.ProcessEvent(new CollectorEvent
      {
        eventType = CollectorEventType.TAG_COUNT,
        value = bonusRealCount
      });

      _allWeaponUsesAttackSpeedOfTheSlowestWeapon =
          _characterData.perks.Any(perk =>
              perk.perkType == CharacterPerk.PerkType.ALL_WEAPON_USES_ATTACK_SPEED_OF_THE_SLOWEST_WEAPON);

      float attackSpeedSlowestCached = 0f;

      // The hook runs inside PostProcessCharacterStat after perk power-ups and passive upgrades,
      // and before the stat-conversion and stat-removal perks. Item contributions therefore see
      // the perk values, and conversions see the item contributions.
      PostProcessCharacterStat(_characterStat, _characterData, () =>
      {
        foreach (var instancedItem in inventoryGrid.AllInstancedItems())
        {
          foreach (var dynamicStatPowerUp in instancedItem.ItemData.dynamicPowerups)
          {
            // The data-defined dynamic power-up scales its value by a count or ratio, so a value
            // of 2 per weapon with 3 weapons adds 6. BlankStatMod keeps the character's power-up
            // modifiers from scaling it.
            var statResolved = SolveDynamicPowerup(dynamicStatPowerUp.dynamicStatID, dynamicStatPowerUp, _characterStat);
            var powerup = new Powerup
            {
              powerupStatID = dynamicStatPowerUp.powerupStatID,
              value = dynamicStatPowerUp.value * statResolved
            };
            _characterStat.AddPowerup(powerup, BlankStatMod);
          }

          foreach (var dynamicStatPowerUp in instancedItem.DynamicPowerUps)
          {
            // Only resolvers that change the character stat a single time are applied here. The
            // dynamic ones were cached in _resolverCacheMCSD and are added live by ResolveDynamic
            // instead.
            if (dynamicStatPowerUp.dynamicPowerUpResolver.ModifyCharacterStat &&
                !dynamicStatPowerUp.dynamicPowerUpResolver.ModifyCharacterStatDynamically)
            {
              var statResolved = new Powerup
              {
                powerupStatID = dynamicStatPowerUp.dynamicPowerUpResolver.powerupStatID,
                value = dynamicStatPowerUp.dynamicPowerUpResolver.ResolveCharacterStat(this, this,
                  dynamicStatPowerUp.affectedInstancedItem, dynamicStatPowerUp.sourceInstancedItem)
              };

              _characterStat.AddPowerup(statResolved, _characterStatMod);
            }
          }

          if (instancedItem.ItemData is InventoryWeaponData instancedWeapon)
          {
            // A non-zero per-kill bonus on the weapon data wins. Otherwise the values of every
            // WEAPON_KILL_COUNT_GIVING_XP perk with at least one matching tag are summed, so
            // matching perks of 0.5 and 1 give 1.5.
            if (instancedWeapon.damageBonusPerKill != 0)
              instancedItem.DamageBonusPerKill = instancedWeapon.damageBonusPerKill;
            else
            {
              var damageBonusPerKill = 0f;
              foreach (var perk in _characterData.perks)
              {
                if (perk.perkType == CharacterPerk.PerkType.WEAPON_KILL_COUNT_GIVING_XP)
                {
                  var contain = false;
                  foreach (var category in perk.categories)
                  {
                    if (instancedItem.HasTag(category))
                    {
                      contain = true;
                      break;
                    }
                  }

                  if (contain)
                  {
                    damageBonusPerKill += perk.value;
                  }
                }
              }

              instancedItem.DamageBonusPerKill = damageBonusPerKill;
            }

            // _CalculateRealAttackSpeed returns a time value that shrinks as attack speed grows,
            // so the largest result belongs to the slowest weapon. That weapon is cached for
            // GetWeaponAttackSpeed.
            if (_allWeaponUsesAttackSpeedOfTheSlowestWeapon)
            {
              var tierWeaponData =
                  GetTieredValue(instancedWeapon.attackSpeed, instancedItem.Rarity, 1f);
              var realSpeed = _CalculateRealAttackSpeed(instancedWeapon,
                instancedItem,
                tierWeaponData);
              if (realSpeed > attackSpeedSlowestCached)
              {
                attackSpeedSlowestCached = realSpeed;
                _slowestWeaponCached = instancedItem;
              }
            }
          }
        }
      });

      _bonusPowerUpRuntimeProvider.UpdateBonusTable(_characterData,
          _characterStat, true, inventoryGrid);

      // The size bonus is a percentage, so 50 scales the default by 1.5. The check caps the scale
      // at default times heroScaleBiggerLimit: with a limit of 2, a bonus of 150 would give 2.5
      // and is cut to 2.
      var sizeBonus = _characterStat.GetStatByID(PowerUpStatID.HeroScaleBonus);
      Vector3 scale = gameManager.DefaultHeroScale * (1 + sizeBonus / 100f);
      if (scale.x / statScalingConfig.heroScaleBiggerLimit > gameManager.DefaultHeroScale.x)
      {
        scale = gameManager.DefaultHeroScale * statScalingConfig.heroScaleBiggerLimit;
      }

      gameManager.HeroTransform.localScale = scale;

      ProcessEffectEveryFloor(effectEveryFloorTypeNew);
      
      // The HP-payment flag and the gold-to-HP fraction are read from perks on every rebuild. Only
      // the first CONVERT_GOLD_TO_HP_ON_EXPANSION perk supplies the fraction.
      _canPayHpToBuyItem = _characterData.perks.Any(perk =>
          perk.perkType == CharacterPerk.PerkType.GAIN_HP_WHEN_PAY_GOLD_BUY_ITEM);
      _fractionGoldToHp = 0;

      var index = _characterData.perks
          .FindIndex(x => x.perkType == CharacterPerk.PerkType.CONVERT_GOLD_TO_HP_ON_EXPANSION);

      if (index != -1)
      {
        _fractionGoldToHp = _characterData.perks[index].value;
      }

      // A normal rebuild refills the shield to its new maximum, so a grid change restores the full
      // shield.
      if (!isNotRebuildShield)
      {
        MaxShieldValue = _characterStat.GetStatByID(PowerUpStatID.MaxShieldValue);
        _currentShield = MaxShieldValue;
      }

      eventCharacterHealthUpdated?.Invoke();
      eventCharacterStatUpdated?.Invoke(CharacterStat);
    }

    /// <summary>
    /// Rebuilds while keeping the shield, then adds temporary and debuff power-ups. currentStat
    /// refers to the same object as _characterStat, so those additions stay in the live stat until
    /// the next RebuildStat.
    /// </summary>
    public CharacterStat GetRealCharacterStat()
    {
      isNotRebuildShield = true;
      RebuildStat();
      var currentStat =  _characterStat;
      isNotRebuildShield = false;

      foreach (var temporalPowerup in _temporalPowerups)
      {
        currentStat.AddPowerup(temporalPowerup.powerup, _characterStatMod);
      }
      
      foreach (var statBonus in _debuffManager.PowerupBonusList)
      {
        currentStat.AddPowerup(statBonus.powerup, _characterStatMod);
      }

      return currentStat;
    }

    /// <summary>
    /// True when any perk scales with grid slot counts. Those counts can change on level-up, so the
    /// stat needs a rebuild.
    /// </summary>
    public bool RebuildStatEachTimeLevelUp
    {
      get
      {
        if (  _characterData.perks.Any(perk =>
                perk.dynamicStatID == DynamicStatID.GridExpandedSlotCount
                ||perk.dynamicStatID == DynamicStatID.GridOpenSlotCount
                || perk.dynamicStatID == DynamicStatID.EmptyOpenSlotCount))
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// All previously active effects are disabled before the new set is enabled. An effect present
    /// in both lists therefore ends up enabled.
    /// </summary>
    private void ProcessEffectEveryFloor(List<EffectEveryFloorType> effectEveryFloorTypeNew)
    {
      foreach (var curType in _effectEveryFloorTypeCurrent)
      {
        DisableEffectEveryFloor(curType);
      }

      foreach (var newType in effectEveryFloorTypeNew)
      {
        EnableEffectEveryFloor(newType);
      }

      _effectEveryFloorTypeCurrent = effectEveryFloorTypeNew;
    }

    private void DisableEffectEveryFloor(EffectEveryFloorType effectType)
    {
      if (effectType == EffectEveryFloorType.MARKED_ENEMY)
      {
        _markedEnemyManager.CanMarkedEnemy = false;
      }
    }

    private void EnableEffectEveryFloor(EffectEveryFloorType effectType)
    {
      if (effectType == EffectEveryFloorType.MARKED_ENEMY)
      {
        _markedEnemyManager.CanMarkedEnemy = true;
      }
    }

    /// <summary>
    /// Created on first use and shared. It is passed wherever a power-up must apply at its face
    /// value, without the character's power-up modifiers.
    /// </summary>
    private CharacterStatMod BlankStatMod
    {
      get
      {
        if (_blankStatMod == null)
          _blankStatMod = new CharacterStatMod();
        return _blankStatMod;
      }
    }

    /// <summary>
    /// Applies perk-driven changes in a fixed order: flat and dynamic perk power-ups, then passive
    /// upgrades, then the caller's hook, then stat-to-stat conversions, and last the stat removals
    /// and invulnerability perk power-ups. Each later step reads the stat as the earlier steps left
    /// it.
    /// </summary>
    private void PostProcessCharacterStat(CharacterStat characterStat, CharacterData characterData,
      Action beforeFinalProcessingHook)
    {
      var deferedAddedPowerUp = new List<Powerup>();

      foreach (var perk in characterData.perks)
      {
        if (perk.perkType == CharacterPerk.PerkType.GIVE_POWERUPS)
        {
          characterStat.AddPowerup(new Powerup
          {
            powerupStatID = perk.powerupStatID, value = perk.value
          }, BlankStatMod);
        }

        else if (perk.perkType == CharacterPerk.PerkType.GIVE_POWERUPS_WITH_DYNAMIC_STAT)
        {
          // The dynamic scale multiplies the perk value, so a value of 0.5 at a WeaponCount of 4
          // gives 2. StatConversion results report solved as true and are held back until all
          // other perk power-ups are in.
          var solved = false;
          var dynamicScale =
              SolveDynamicStat(perk.dynamicStatID, perk, characterStat, out solved, perk.useStatBase);
          var convertedPowerup = new Powerup
          {
            powerupStatID = perk.powerupStatID, value = perk.value * dynamicScale
          };

          if (!solved)
          {
            characterStat.AddPowerup(convertedPowerup, BlankStatMod);
          }
          else
          {
            deferedAddedPowerUp.Add(convertedPowerup);
          }
        }
      }

      foreach (var powerup in deferedAddedPowerUp)
      {
        characterStat.AddPowerup(powerup, BlankStatMod);
      }

      // When DataManager.Instance is null, passive upgrades are skipped. A passive ID with no
      // manifest entry is logged and skipped, and only economic levels flagged isPowerup add a
      // power-up.
      if (DataManager.Instance != null)
      {
        foreach (var perk in DataManager.Instance.PassiveUpgrades)
        {
          var dataPass = passiveDataManifest.GetData(perk.passiveID);
          if (dataPass == null)
          {
            Debug.LogWarning("PassiveData Not Found : " + perk.passiveID);
          }
          else
          {
            var economic = dataPass.GetEconomicPassive(perk.upgradeLevel);
            if (economic.isPowerup)
            {
              characterStat.AddPowerup(economic.powerup, BlankStatMod);
            }
          }
        }
      }

      beforeFinalProcessingHook?.Invoke();

      foreach (var perk in characterData.perks)
      {
        if (perk.perkType == CharacterPerk.PerkType.DYNAMIC_POWERUP_CONVERT_BY_STAT)
        {
          // The resolved value is added to the target stat, and then the source stat is set to 0,
          // so the source's value is moved rather than copied. Perks whose resolver is not a
          // DynamicConvertStatToStat are ignored.
          var resolver = perk.resolver as DynamicConvertStatToStat;
          if (resolver != null)
          {
            var valueToStat = resolver.Resolve(this, this, null, null);

            var convertedPowerup = new Powerup
            {
              powerupStatID = resolver.powerupStatID, value = valueToStat
            };

            characterStat.AddPowerup(convertedPowerup, BlankStatMod);

            characterStat.SetStatValue(resolver.powerUpStatIDToConvert, 0, BlankStatMod);
          }
        }
      }

      foreach (var perk in characterData.perks)
      {
        if (perk.perkType == CharacterPerk.PerkType.REMOVE_STAT_BEHAVIOR)
        {
          characterStat.SetStatValue(perk.powerupStatID, 0, BlankStatMod);
        }
        else if (perk.perkType == CharacterPerk.PerkType.GIVE_POWERUPS_WITH_INVULNERABLE)
        {
          bool needds;
          float dynamicScale = SolveDynamicStat(perk.dynamicStatID, perk, characterStat, out needds);
          var convertedPowerup = new Powerup
          {
            powerupStatID = perk.powerupStatID,
            value = perk.value * dynamicScale
          };
          characterStat.AddPowerup(convertedPowerup, BlankStatMod);
        }
      }
    }

    /// <summary>
    /// StatConversion is refused here because it needs a perk to name the source stat and divisor.
    /// Every other ID is forwarded with a null perk.
    /// </summary>
    public float SolveDynamicStat(DynamicStatID dynamicStatID)
    {
      if (dynamicStatID == DynamicStatID.StatConversion)
      {
        // still need another step to access CharacterStat since it does not know all the powerup from items
        // solved below in PostProcessCharacterStat
        Debug.LogError("StatConversion not implemented.");
        return 0f;
      }

      return SolveDynamicStat(dynamicStatID, null, _characterStat, out var needds);
    }

    /// <summary>
    /// Returns the count or value that scales a perk. isDelayedPowerup is set only for
    /// StatConversion, and unknown IDs give 0.
    /// </summary>
    private float SolveDynamicStat(DynamicStatID dynamicStatID, CharacterPerk perk, CharacterStat characterStat,
      out bool isDelayedPowerup, bool getBaseStat = false)
    {
      isDelayedPowerup = false;
      switch (dynamicStatID)
      {
        case DynamicStatID.WeaponCount:
          return inventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData);
        case DynamicStatID.UniqueWeaponCount:
          return CountUniqueWeapon();
        case DynamicStatID.EquipmentCount:
          return inventoryGrid.AllInstancedItems().Count(x => !(x.ItemData is InventoryWeaponData));
        case DynamicStatID.ItemCount:
          return inventoryGrid.AllInstancedItems().Count();
        case DynamicStatID.GridOpenSlotCount:
          return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked).Count();
        // Unlocked cells minus the character's starting cell count. With 30 unlocked and 24 at the
        // start, this gives 6.
        case DynamicStatID.GridExpandedSlotCount:
          return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked).Count() - _characterData.startingInventoryMask.StartCellNumber;
        case DynamicStatID.EmptyOpenSlotCount:
          return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked && !x.HasPlacedItem).Count();
        case DynamicStatID.WeaponCategoryCount:
          if (perk.notContainWeaponCategory)
          {
            return inventoryGrid.AllInstancedItems()
                .Count(x => x.ItemData != null && !x.HasTag(perk.weaponCategory));
          }

          return inventoryGrid.AllInstancedItems()
              .Count(x => x.ItemData != null && x.HasTag(perk.weaponCategory));
        // The secondary stat goes through ResolveDynamic and is divided by the perk's
        // secondaryValue, so a stat of 40 with a divisor of 10 gives 4. getBaseStat reads the
        // stat's base value instead of its current value.
        case DynamicStatID.StatConversion:
          isDelayedPowerup = true;
          if (getBaseStat)
            return ResolveDynamic(
                   characterStat.GetStatBaseByID(perk.secondaryStatID),
                   perk.secondaryStatID) /
                   perk.secondaryValue;

          return ResolveDynamic(
                     characterStat.GetStatByID(perk.secondaryStatID),
                     perk.secondaryStatID) /
                 perk.secondaryValue;
        // One weapon gives 0 and three weapons give 2. Max keeps an empty inventory at 0.
        case DynamicStatID.WeaponCountExceptSingle:
          return Mathf.Max(0,
              inventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData) -
              1);
        case DynamicStatID.WeaponCountWithSpecificRare:
          return inventoryGrid.AllInstancedItems()
              .Count(x => x.ItemData is InventoryWeaponData && x.Rarity == perk.rarityValue);
        case DynamicStatID.EquipmentCountWithSpecificRare:
          return inventoryGrid.AllInstancedItems().Count(x =>
              !(x.ItemData is InventoryWeaponData) && x.Rarity == perk.rarityValue);
        case DynamicStatID.ItemCountWithSpecificRare:
          return inventoryGrid.AllInstancedItems().Count(x => x.Rarity == perk.rarityValue);
        case DynamicStatID.TotalKillCount:
          return _dpsTracker.KillCount;
        case DynamicStatID.TotalAmountHealingOverflowed:
          return _overheal;
        case DynamicStatID.TotalAmountHealthLostOnLevel:
          return _takeDamaged;
        default:
          return 0f;
      }
    }

    public float SolveDynamicPowerUp(DynamicStatID dynamicStatID, DynamicPowerup dynamicPowerUp)
    {
      return SolveDynamicPowerup(dynamicStatID, dynamicPowerUp, _characterStat);
    }

    /// <summary>
    /// Mirrors SolveDynamicStat for item-defined dynamic power-ups, with a few differences.
    /// Category matching checks the tags on ItemData, the rarity counts honour invertRarity, a
    /// StatConversion divisor of 0 returns 0, and TotalAmountHealthLostOnLevel falls to the default
    /// of 0.
    /// </summary>
    private float SolveDynamicPowerup(DynamicStatID dynamicStatID, DynamicPowerup dyncPowerup,
      CharacterStat characterStat)
    {
      switch (dynamicStatID)
      {
        case DynamicStatID.WeaponCount:
          return inventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData);
        case DynamicStatID.UniqueWeaponCount:
          return CountUniqueWeapon();
        case DynamicStatID.EquipmentCount:
          return inventoryGrid.AllInstancedItems().Count(x => !(x.ItemData is InventoryWeaponData));
        case DynamicStatID.ItemCount:
          return inventoryGrid.AllInstancedItems().Count();
        case DynamicStatID.GridOpenSlotCount:
          return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked).Count();
        case DynamicStatID.GridExpandedSlotCount:
          return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked).Count() - _characterData.startingInventoryMask.StartCellNumber;
        case DynamicStatID.EmptyOpenSlotCount:
          return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked && !x.HasPlacedItem).Count();
        case DynamicStatID.WeaponCategoryCount:
          return inventoryGrid.AllInstancedItems()
              .Count(x => x.ItemData != null && x.ItemData.HasTag(dyncPowerup.weaponCategory));
        case DynamicStatID.StatConversion:
          if (dyncPowerup.secondaryValue == 0) return 0f;
          else return ResolveDynamic(characterStat.GetStatByID(dyncPowerup.secondaryStatID),
                       dyncPowerup.secondaryStatID) /
                   dyncPowerup.secondaryValue;
        case DynamicStatID.WeaponCountExceptSingle:
          return Mathf.Max(0,
              inventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData) -
              1);
        case DynamicStatID.WeaponCountWithSpecificRare:
          return dyncPowerup.invertRarity
              ? inventoryGrid.AllInstancedItems()
                  .Count(x => x.ItemData is InventoryWeaponData && x.Rarity != dyncPowerup.rarityValue)
              : inventoryGrid.AllInstancedItems()
                  .Count(x => x.ItemData is InventoryWeaponData && x.Rarity == dyncPowerup.rarityValue);
        case DynamicStatID.EquipmentCountWithSpecificRare:
          return dyncPowerup.invertRarity
              ? inventoryGrid.AllInstancedItems().Count(x =>
                  !(x.ItemData is InventoryWeaponData) && x.Rarity != dyncPowerup.rarityValue)
              : inventoryGrid.AllInstancedItems().Count(x =>
                  !(x.ItemData is InventoryWeaponData) && x.Rarity == dyncPowerup.rarityValue);
        case DynamicStatID.ItemCountWithSpecificRare:
          return dyncPowerup.invertRarity
              ? inventoryGrid.AllInstancedItems().Count(x => x.Rarity != dyncPowerup.rarityValue)
              : inventoryGrid.AllInstancedItems().Count(x => x.Rarity == dyncPowerup.rarityValue);
        case DynamicStatID.TotalKillCount:
          return _dpsTracker.KillCount;
        case DynamicStatID.TotalAmountHealingOverflowed:
          return _overheal;
        default:
          return 0f;
      }
    }

    /// <summary>
    /// Reused between calls to avoid allocating a set on every count.
    /// </summary>
    private HashSet<ItemID> _itemIdBuffer;

    /// <summary>
    /// Counts distinct weapon ItemIDs, so two copies of the same weapon count as 1.
    /// </summary>
    private int CountUniqueWeapon()
    {
      if (_itemIdBuffer == null)
      {
        _itemIdBuffer = new HashSet<ItemID>();
      }

      _itemIdBuffer.Clear();
      inventoryGrid.AllInstancedItems()
          .ForEach(x =>
          {
            if (x.ItemData is InventoryWeaponData)
            {
              _itemIdBuffer.Add(x.ItemData.ItemID);
            }
          });

      return _itemIdBuffer.Count;
    }

    /// <summary>
    /// Runs on every health event. Assigning Health raises the event again, and on that pass health
    /// already equals MaxHealth, so the recursion stops after one level.
    /// </summary>
    private void UpdateHealth()
    {
      if (Health > MaxHealth)
      {
        Health = MaxHealth;
      }
    }

    /// <summary>
    /// Rebuilds every weapon player from the grid. Mount capacity is counted first: a weapon with
    /// components needs one mount per component, and shield items size the anchoring ring. Each
    /// weapon is then loaded, or each component after InitializeComponents. A SHIELD_UNIT perk with
    /// at least one shield item adds a shield player that joins _weaponPlayers but not
    /// _instancedWeapons or the mounting slots.
    /// </summary>
    public void SynchronizeWeapons()
    {
      ClearWeaponPlayers();

      var weaponCount = 0;
      var blockingShieldCount = 0;
      foreach (var instancedItem in inventoryGrid.AllInstancedItems())
      {
        if (instancedItem.ItemData is InventoryWeaponData weaponData)
        {
          if (weaponData.isShieldItem) blockingShieldCount++;
          if (weaponData.hasComponent)
          {
            weaponCount += weaponData.componentData.components.Count;
          }
          else
          {
            weaponCount++;
          }
        }
      }

      _mountingManager.ConfigureCapacity(weaponCount);
      _anchoringManager.GetRingProvider().ConfigureRingCapacity(blockingShieldCount);
      foreach (var gridPlacedItem in inventoryGrid.AllPlacedItems())
      {
        if (gridPlacedItem.ItemData is InventoryWeaponData weaponData)
        {
          if (weaponData.hasComponent)
          {
            gridPlacedItem.InstancedItem.InitializeComponents();
            foreach (var component in gridPlacedItem.InstancedItem.Components)
            {
              LoadWeapon(component, true, null);
            }
          }
          else
          {
            LoadWeapon(gridPlacedItem.InstancedItem, true, null);
          }
        }
      }

      if (blockingShieldCount > 0 && _characterData.HasPerk(CharacterPerk.PerkType.SHIELD_UNIT, out var perk))
      {
        var shieldItem = new InstancedItem(inventoryItemManifest.GetItem(perk.itemID), ItemRarity.NORMAL);
        LoadWeapon(shieldItem, false, (loadedPlayer) => { _weaponPlayers.Add(loadedPlayer); });
      }
    }

    /// <summary>
    /// Returns 0 while the stat block is null.
    /// </summary>
    public float BarrelBonus => (_characterStat?.barrelsBonus ?? 0) * statScalingConfig.barrelIncrease;

    public float OverHeal => _overheal;

    /// <summary>
    /// The setter raises the health event, and through UpdateHealth that clamps the new value to
    /// MaxHealth.
    /// </summary>
    public float Health
    {
      get => health;
      set
      {
        health = value;
        eventCharacterHealthUpdated?.Invoke();
      }
    }

    public float Luck => _characterStat?.luck ?? 0;

    private void IncreaseLuck(int amount)
    {
      _characterStat.luck += amount;
    }

    /// <summary>
    /// Writes go straight to the live stat, so the next RebuildStat replaces them with base plus
    /// stacked bonuses.
    /// </summary>
    public int RevivalCount
    {
      get { return _characterStat?.revival ?? 0; }
      set
      {
        if (_characterStat != null)
        {
          _characterStat.revival = value;
        }
      }
    }

    /// <summary>
    /// Base max health plus resolved vitality plus level and conversion bonuses, with a floor of 1.
    /// For example, 20 + 5 + 3 gives 28, while a vitality of -30 in the same sum gives 1.
    /// </summary>
    public float MaxHealth
    {
      get
      {
        if (_characterStat != null)
        {
          return Mathf.Max(_characterStat.maxHealthBase + Vitality + _bonusHealth, 1f);
        }

        return 1f;
      }
    }

    /// <summary>
    /// This and the power getters below pass the stat through ResolveDynamic, so perk resolvers and
    /// cached item resolvers are added at read time.
    /// </summary>
    public float Vitality
    {
      get
      {
        if (_characterStat != null)
        {
          var stat = _characterStat.GetStatByID(PowerUpStatID.HealHP);
          return ResolveDynamic(stat, PowerUpStatID.HealHP);
        }

        return 0f;
      }
    }

    public float MagicPower
    {
      get
      {
        if (_characterStat != null)
        {
          var stat = _characterStat.GetStatByID(PowerUpStatID.MagicPower);
          return ResolveDynamic(stat, PowerUpStatID.MagicPower);
        }

        return 0f;
      }
    }

    public float MeleePower
    {
      get
      {
        if (_characterStat != null)
        {
          var stat = _characterStat.GetStatByID(PowerUpStatID.MeleePower);
          return ResolveDynamic(stat, PowerUpStatID.MeleePower);
        }

        return 0f;
      }
    }

    public float ProjectilePower
    {
      get
      {
        if (_characterStat != null)
        {
          var stat = _characterStat.GetStatByID(PowerUpStatID.ProjectilePower);
          return ResolveDynamic(stat, PowerUpStatID.ProjectilePower);
        }

        return 0f;
      }
    }

    public float Recovery
    {
      get
      {
        if (_characterStat != null)
        {
          var stat = _characterStat.GetStatByID(PowerUpStatID.Recovery);
          return ResolveDynamic(stat, PowerUpStatID.Recovery);
        }

        return 0f;
      }
    }

    /// <summary>
    /// Base speed times the stat modifier times the share the debuffs leave. For example, 5 × 1.2 ×
    /// (1 − 0.25) gives 4.5, which ResolveDynamic then adjusts. It reads 0 until the character is
    /// initialised.
    /// </summary>
    public float MoveSpeed
    {
      get
      {
        if (_characterStat == null || _gameConfig == null || _heroMovement == null)
          return 0f;

        var baseSpeed = _gameConfig.heroMovementSpeedBase * _characterStat.MoveSpeedMod *
                        (1 - _debuffManager.SpeedMod);
        var finalSpeed = ResolveDynamic(baseSpeed, PowerUpStatID.MoveSpeed);
        return finalSpeed;
      }
    }

    /// <summary>
    /// Only speed above the base counts. With a base of 5, a speed of 6 and a config multiplier of
    /// 1.5, the result is 1 + 0.2 × 1.5 = 1.3. Slower speeds return 1.
    /// </summary>
    public float MoveSpeedMultiplier
    {
      get
      {
        var speed = MoveSpeed;
        if (speed <= _gameConfig.heroMovementSpeedBase)
          return 1f;

        var bonus = (speed - _gameConfig.heroMovementSpeedBase) / _gameConfig.heroMovementSpeedBase;
        return 1 + bonus * _gameConfig.heroMovementSpeedIncreaseMultiplier;
      }
    }

    public float AccelerationTimer
    {
      get
      {
        if (_heroMovement != null)
        {
          return _heroMovement.AccelerationTimer;
        }

        return 0f;
      }
    }

    /// <summary>
    /// The hero counts as stationary only if HeroMovement reports it and no movement-driven action
    /// is still running. Without HeroMovement it reads as stationary.
    /// </summary>
    public bool IsStationary
    {
      get
      {
        if (_heroMovement != null)
        {
          if (_heroMovement.IsStationary)
          {
            foreach (var action in characterActions)
            {
              if (action.action is IMovementUpdate)
              {
                if (!action.action.IsCompleted())
                {
                  return false;
                }
              }
            }

            return true;
          }

          return false;
        }

        return true;
      }
    }

    public float Armor
    {
      get
      {
        if (_characterStat != null)
        {
          return _characterStat.armor + ResolveDynamicArmor();
        }

        return 0f;
      }
    }

    /// <summary>
    /// Armor including item dynamic armor is rounded to an integer before the config lookup, so 7.4
    /// maps as 7.
    /// </summary>
    public float DamageReduction
    {
      get
      {
        if (_characterStat != null)
        {
          var reduction = statScalingConfig.GetArmorValueMapping(Mathf.RoundToInt(_characterStat.armor + ResolveDynamicArmor()));
          return reduction;
        }

        return 0f;
      }
    }

    //for easy access by dynamicPowerup
    public void IncreaseDodgedChance(int amount)
    {
      _characterStat.dodgeChance += amount;
    }

    /// <summary>
    /// Adds item dynamic dodge resolvers that do not write into the character stat.
    /// </summary>
    private float DodgeStat
    {
      get
      {
        var dodgeStat = 0f;
        if (_characterStat != null)
        {
          dodgeStat = _characterStat.dodgeChance + ResolveItemDynamicPowerUp(PowerUpStatID.Dodge);
        }

        return dodgeStat;
      }
    }

    /// <summary>
    /// The stat is scaled to a probability and clamped to the allowed maximum. A stat of 30 with an
    /// increase of 0.01 gives 0.3. AddDamage rolls against this value.
    /// </summary>
    private float DodgeChance => Math.Clamp(DodgeStat * statScalingConfig.dodgeChanceIncrease, 0f, MaxDodgeChance);

    /// <summary>
    /// The config cap plus the bonus read as percent points, clamped to the final cap. With a cap
    /// of 0.6 and a bonus of 10, this is 0.7 before the final clamp.
    /// </summary>
    public float MaxDodgeChance =>
        Mathf.Clamp(statScalingConfig.maxDodgeChance + (_characterStat?.maxDodgeBonus ?? 0) * 0.01f, 0f,
            statScalingConfig.maxDodgeChanceFinal);

    public float AttractDistance
    {
      get
      {
        return attractDistanceBase;
      }
    }

    /// <summary>
    /// These hero getters read HeroMovement, which is unset before initialisation and after
    /// HandleRunEnd.
    /// </summary>
    public Transform HeroTransform => _heroMovement.transform;
    public Vector3 HeroPosition
    {
      get
      {
        var hero = _heroMovement.transform;
        return hero.position;
      }
    }

    public float3 HeroPosition3
    {
      get
      {
        var hero = _heroMovement.transform;
        return hero.position;
      }
    }

    public double Experience => experience;
    public List<int> InventoryPoints => inventoryPoints;


    public float EnemySpeedMod
    {
      get
      {
        if (_characterStat != null)
        {
          return _characterStat.enemySpeed * statScalingConfig.enemySpeedModifier;
        }

        return 0f;
      }
    }

    /// <summary>
    /// Temporary EnemyAmount power-ups are summed here because they are not part of the rebuilt
    /// stat. A stat of 10 plus 5 from temporary power-ups is scaled as 15.
    /// </summary>
    public float EnemyAmountModifier
    {
      get
      {
        if (_characterStat != null)
        {
          var status = Enumerable.Sum(
                  _temporalPowerups.FindAll(x => x.powerup.powerupStatID == PowerUpStatID.EnemyAmount)
                      .ConvertAll(x => x.powerup.value));
          return (_characterStat.enemyAmount + status) * statScalingConfig.enemyAmountModifier;
        }

        return 0f;
      }
    }

    /// <summary>
    /// Temporary EliteCount power-ups are added before rounding to a whole count.
    /// </summary>
    public int EliteCountBonus
    {
      get
      {
        if (_characterStat != null)
        {
          var status = Enumerable.Sum(
              _temporalPowerups.FindAll(x => x.powerup.powerupStatID == PowerUpStatID.EliteCount)
                  .ConvertAll(x => x.powerup.value));
          return Mathf.RoundToInt(_characterStat.eliteCount + status);
        }

        return 0;
      }
    }

    public float StrengthIncrease
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.strengthIncrease;
        }

        return 0f;
      }
    }

    public float DexterityIncrease
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.dexterityIncrease;
        }

        return 0f;
      }
    }

    public float MagicIncrease
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.magicIncrease;
        }

        return 0f;
      }
    }

    public int BonusInventoryPoint => _bonusInventoryPoint;
    /// <summary>
    /// Per-level points plus the landmark bonus points that AddBonusInventoryPoint accumulates.
    /// </summary>
    public int InventoryPointCount => inventoryPoints.Sum() + _bonusInventoryPoint;
    public bool IsHeroDead
    {
      get => _isHeroDead;
      set => _isHeroDead = value;
    }

    public int Gold => gold;
    public int MetaCurrencyInRun => metaCurrencyInRun;
    public int CharacterLevel => characterLevel;
    
    public GameObject InventoryGrid => inventoryGrid.gameObject;

    /// <summary>
    /// Uses the integer overload of UnityEngine.Random.Range, whose maximum is exclusive, so a
    /// range of 1 to 3 yields 1 or 2.
    /// </summary>
    public int NumberGoldGivingOnHit
    {
      get
      {
        if (statScalingConfig != null)
        {
          return UnityEngine.Random.Range(statScalingConfig.goldGivingOnHitConfig.min,
              statScalingConfig.goldGivingOnHitConfig.max);
        }

        return 0;
      }
    }

    public int GoldGainOnHitAmount
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.goldGivingOnHitConfig.goldGainAmount;
        }

        return 0;
      }
    }

    public int NumberGoldOnKillMarkedEnemy
    {
      get
      {
        if (statScalingConfig != null)
        {
          return UnityEngine.Random.Range(statScalingConfig.markedEnemyConfig.extraGoldOnKillMarkedEnemy.min, statScalingConfig.markedEnemyConfig.extraGoldOnKillMarkedEnemy.max);
        }
        return 0;
      }
    }

    public int GoldGainOnKillMarkedEnemyAmount
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.markedEnemyConfig.extraGoldOnKillMarkedEnemy.goldGainAmount;
        }
        return 0;
      }
    }

    /// <summary>
    /// Packs a random count in x, with the maximum exclusive, and the gold amount per drop in y. It
    /// is the zero vector without a config.
    /// </summary>
    public Vector2Int GoldGivingWhenKillNormalEnemyData
    {
      get
      {
        if (statScalingConfig != null)
        {
          var goldGainAmount = statScalingConfig.goldGivingWhenKillNormalEnemyConfig.goldGainAmount;
          return new Vector2Int(UnityEngine.Random.Range(statScalingConfig.goldGivingWhenKillNormalEnemyConfig.min, statScalingConfig.goldGivingWhenKillNormalEnemyConfig.max), goldGainAmount);
        }

        return Vector2Int.zero;
      }
    }

    public Vector2Int GoldGivingWhenKillEliteEnemyData
    {
      get
      {
        if (statScalingConfig != null)
        {
          var goldGainAmount = statScalingConfig.goldGivingWhenKillEliteEnemyConfig.goldGainAmount;
          return new Vector2Int(UnityEngine.Random.Range(statScalingConfig.goldGivingWhenKillEliteEnemyConfig.min, statScalingConfig.goldGivingWhenKillEliteEnemyConfig.max), goldGainAmount);
        }
        return Vector2Int.zero;
      }
    }

    public float IncreaseMeleePowerValue
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.markedEnemyConfig.increaseMeleePowerValue;
        }
        return 0f;
      }
    }

    public float MarkedEnemyHealthMod
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.markedEnemyConfig.markedEnemyHealthMod;
        }
        return 0f;
      }
    }

    public float MarkedEliteHealthMod
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.markedEnemyConfig.markedEliteHealthMod;
        }
        return 0f;
      }
    }

    public float MarkedEnemySpeedMod
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.markedEnemyConfig.markedEnemySpeedMod;
        }
        return 0f;
      }
    }

    public float GetCurseStatusDuration
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.curseStatusData.duration;
        }
        return 0f;
      }
    }

    public float GetCurseStatusSlowValue
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.curseStatusData.slowValue;
        }
        return 0f;
      }
    }

    public float GetCurseStatusDamageBaseRatio
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.curseStatusData.ratioDamageBase;
        }
        return 0f;
      }
    }

    /// <summary>
    /// Packs the status duration in x and the base slow value in y.
    /// </summary>
    public Vector2 GetLambStatusData
    {
      get
      {
        if (statScalingConfig != null)
        {
          return new Vector2(statScalingConfig.lampStatusData.duration, statScalingConfig.lampStatusData.slowValueBase);
        }
        return Vector2.zero;
      }
    }

    /// <summary>
    /// Without a config, returns zeroed data with a null resolver.
    /// </summary>
    public PoisonCloudData GetPoisonCloudData
    {
      get
      {
        if (statScalingConfig != null)
        {
          return statScalingConfig.poisonCloudData;
        }
        return new PoisonCloudData
        {
          dynamicPowerUpResolver = null,
          lifeTime = 0f,
          chance = 0f,
          slowValue = 0f,
          duration = 0f
        };
      }
    }

    public bool CheckKillCountByStatus { get; set; }
    
    public int GetCurrentNumberKill(StatusEffectID statusEffectID)
    {
      if (_killCountWithStatusData.ContainsKey(statusEffectID))
      {
        return _killCountWithStatusData[statusEffectID];
      }
      return 0;
    }

    public float GetBonusPowerUpRunTime(PowerUpStatID powerUpStatID, bool containPerk)
    {
      return _bonusPowerUpRuntimeProvider.GetBonusPowerUpRunTime(powerUpStatID, containPerk);
    }

    public float FindMatchingShieldValueConvert(float value)
    {
      return statScalingConfig.FindMatchingShieldValueConvert(value);
    }

    #endregion

    #region Character Stat And Adjustments

    /// <summary>
    /// The table is indexed by level − 1. Levels past the table's end reuse the last row, so with
    /// 20 rows, level 25 needs the same experience as level 20.
    /// </summary>
    public double RequiredExperience()
    {
      var index = characterLevel - 1;
      if (index >= experienceTable.expToLevelUpTable.Count)
      {
        return experienceTable.expToLevelUpTable.Last().requiredExp;
      }

      return experienceTable.expToLevelUpTable[index].requiredExp;
    }

    public int InventoryPointsForLevel(int level)
    {
      var index = level - 1;
      if (index >= experienceTable.expToLevelUpTable.Count)
      {
        return experienceTable.expToLevelUpTable.Last().inventoryPoints;
      }

      return experienceTable.expToLevelUpTable[index].inventoryPoints;
    }
    
    /// <summary>
    /// Delegates the immunity window and optional flash to Hero, and plays the immunity sound only
    /// when asked.
    /// </summary>
    public void SetInvulnerability(float duration, bool flash, bool sfx)
    {
      _hero.SetImmunity(duration, flash);
      if (sfx)
      {
        _soundPlayer.PlaySFXSound(GameSoundID.CharacterImmunity);
      }
    }

    #endregion

    #region Experience, LevelUp, Inventory Point

    /// <summary>
    /// Adds a batch of data. Highly recommended over invoking individual enemy kills because those require disposal of the native containers after each call which is slow even for the job system.
    /// </summary>
    /// <param name="collectedData"></param>
    public void AddExperienceBatch(NativeList<EnemyDeathData> collectedData)
    {
      // Summed as integers and passed to AddExperience once, so the whole batch goes through a
      // single multiplier and level-up pass.
      int totalExp = 0;
      foreach (var data in collectedData)
      {
        totalExp += data.exp;
      }
      AddExperience(totalExp);
    }

    /// <summary>
    /// Ignored after death or game end. The gain is exp × (1 + expGain × increase) × (1 + modifier)
    /// × the level multiplier: 10 exp with an expGain of 20, an increase of 0.01, a modifier of 0
    /// and a level multiplier of 1.5 gives 18. DPSTracker receives the unscaled amount.
    /// </summary>
    public void AddExperience(float exp)
    {
      if (_isHeroDead)
      {
        return;
      }

      if (gameManager.IsGameEnded)
      {
        return;
      }

      var droppedExp =
          exp * (1 + _characterStat.expGain * statScalingConfig.experienceGainIncrease) *
          (1 + _experienceGainModifier) * _levelExpModifier;
      experience += droppedExp;
      _dpsTracker.AddRawCharacterExperience(exp);
      eventExperienceUpdated?.Invoke();
      if (experience >= RequiredExperience())
      {
        LevelUpMultiple();
      }
    }

    /// <summary>
    /// Keeps levelling while enough experience remains and carries the remainder. With requirements
    /// of 10 and 15, 30 exp goes from level 1 to 3 with 5 left. Each level adds the inventory
    /// points of the level being left, one point of bonus max health and current health, and any
    /// landmark bonus at the new level. Collector and sound feedback are emitted once for the whole
    /// batch.
    /// </summary>
    private void LevelUpMultiple()
    {
      var prevLevel = characterLevel;
      while (experience >= RequiredExperience())
      {
        inventoryPoints.Add(InventoryPointsForLevel(characterLevel));
        experience -= RequiredExperience();
        characterLevel++;
        _bonusHealth++;
        health++;
        _levedUpCount++;

        AddBonusInventoryPoint();

        eventInventoryPointsUpdated?.Invoke();
        eventCharacterLevelUpdated?.Invoke();
        eventExperienceUpdated?.Invoke();
        eventCharacterHealthUpdated?.Invoke();
      }

      collectorManager.ProcessEvent(new CollectorEvent
      {
        eventType = CollectorEventType.LEVEL,
        value = characterLevel - prevLevel
      });

      _soundPlayer.PlayUISound(GameSoundID.Levelup);
    }

    /// <summary>
    /// Empties both the per-level points and the landmark bonus points.
    /// </summary>
    public void ClearInventoryPoints()
    {
      _bonusInventoryPoint = 0;
      inventoryPoints.Clear();
      eventInventoryPointsUpdated?.Invoke();
    }

    public void IncreaseInventoryPoints()
    {
      inventoryPoints.Add(InventoryPointsForLevel(characterLevel));
      eventInventoryPointsUpdated?.Invoke();
      _soundPlayer.PlaySFXSound(GameSoundID.InventoryPointGained);
    }

    /// <summary>
    /// Debug helpers that only work in the LEVELING state. Each step adds exactly the current
    /// requirement before multipliers are applied.
    /// </summary>
    public void TestLevelUp()
    {
      if (GameStateMachine.Instance.CurrentStateID == StateID.LEVELING)
      {
        AddExperience((float)RequiredExperience());
      }
    }

    private void TestMultipleLevelUp(int times = 5)
    {
      if (GameStateMachine.Instance.CurrentStateID == StateID.LEVELING)
      {
        for (var i = 0; i < times; i++)
        {
          AddExperience((float)RequiredExperience());
        }
      }
    }

    #endregion

    #region Gold

    /// <summary>
    /// When gold-to-HP conversion is active, a sale's raw amount becomes max HP instead of gold.
    /// Otherwise the gain is scaled and the fractional part is carried. With a multiplier of 1.5,
    /// gaining 3 gives 4 and carries 0.5, and a second gain of 3 gives 5 with nothing carried.
    /// </summary>
    public void AddGold(int amount, bool isSell = false)
    {
      if ((GainFractionGoldToMaxHp & isSell))
      {
        AddMaxHp(amount);
        return;
      }
      var goldToGain = amount * _characterStat.ResourceGainMod * (1f + _goldGainModifier) + goldFractional;
      var goldToGainInt = Mathf.FloorToInt(goldToGain);
      goldFractional = goldToGain - goldToGainInt;

      // Part of the whole gold is diverted into max HP, and only the remainder is added to gold.
      if (GainFractionGoldToMaxHp)
      {
        ConvertGoldToMaxHp(goldToGainInt, out var numberGoldAfterConvertInt);
        goldToGainInt = numberGoldAfterConvertInt;
      }

      gold += goldToGainInt;
      _dpsTracker.AddGoldEarned(goldToGainInt);
      eventCharacterGoldUpdated?.Invoke(gold);
    }

    /// <summary>
    /// Splits gold into an HP share and a kept share, each floored with its remainder carried in a
    /// field. With a fraction of 0.25 and a ratio of (10, 1), 20 gold gives an HP share of 5 gold,
    /// which is 0.5 HP; that floors to 0 and carries 0.5 in maxHpFractional, while 15 gold is kept.
    /// The HP-share remainder is added into the kept-share sum, and then the field is overwritten
    /// with the kept-share remainder.
    /// </summary>
    public void ConvertGoldToMaxHp(int goldAmount, out int numberGoldAfterConvertInt)
    {
      var floatNumberHpConvert = goldAmount * _fractionGoldToHp + goldConvertToHpFractional;
      var intNumberGoldConvert = Mathf.FloorToInt(floatNumberHpConvert);
      goldConvertToHpFractional = floatNumberHpConvert - intNumberGoldConvert;

      var converted = GetNumberHpConvertFromGold(intNumberGoldConvert) + maxHpFractional;
      var numberHpConvert = Mathf.FloorToInt(converted);
      maxHpFractional = converted - numberHpConvert;

      var numberGoldAfterConvert = goldAmount * (1 - _fractionGoldToHp) + goldConvertToHpFractional;
      numberGoldAfterConvertInt = Mathf.FloorToInt(numberGoldAfterConvert);
      goldConvertToHpFractional = numberGoldAfterConvert - numberGoldAfterConvertInt;

      AddMaxHp(numberHpConvert);
    }
    /// <summary>
    /// Raises max health and current health by the same amount, then clamps.
    /// </summary>
    private void AddMaxHp(int value)
    {
      _bonusHealth += value;
      health += value;
      UpdateHealth();
      eventCharacterHealthUpdated?.Invoke();
    }

    /// <summary>
    /// Gold divided by the ratio's x times its y, so 30 gold at (10, 2) gives 6 HP. An x of 0 is
    /// excluded by the callers' ratio checks.
    /// </summary>
    public float GetNumberHpConvertFromGold(int goldAmount)
    {
      return goldAmount / statScalingConfig.goldToHpRatio.x * statScalingConfig.goldToHpRatio.y;
    }
    public float GetNumberHpConvertFromPrice(int goldAmount)
    {
      return goldAmount / statScalingConfig.priceToHpRatio.x * statScalingConfig.priceToHpRatio.y;
    }
    /// <summary>
    /// A purchase paid with HP lowers bonus max health by the full price if the remaining HP stays
    /// at or above the config limit. It returns in either case, so gold is left untouched. A plain
    /// removal does nothing when gold is short.
    /// </summary>
    public void RemoveGold(int amount, bool isBuy = false)
    {
      if (CanPayHpToBuyItem & isBuy)
      {
        if ((MaxHealth - amount) >= statScalingConfig.limitHealthWhenPayHpToBuyItem)
        {
          _bonusHealth -= amount;
          UpdateHealth();
          eventCharacterHealthUpdated?.Invoke();
          eventCharacterStatUpdated?.Invoke(CharacterStat);
        }

        return;
      }
      if (gold >= amount)
      {
        gold -= amount;
        eventCharacterGoldUpdated?.Invoke(gold);
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.COST_GOLD,
          value = amount
        });
      }
    }
    #endregion
    
    public bool IsReviving
    {
      get => _isReviving;

      set => _isReviving = value;
    }
    
    /// <summary>
    /// Unlike the other VFX values, the spawn height replaces the position's y instead of
    /// offsetting it.
    /// </summary>
    public void SpawnVFXRevive(Vector3 position) {
      var vfx = vfxRevivePrefab;
      if(!gameManager.IsVfxHighQuality())
        vfx = vfxAlternateRevivePrefab;
      var obj = Instantiate(vfx);
      position.y = offsetYSpawnVFX;
      obj.transform.position = position;
      if (vfxReviveDuration > 0f) {
        Destroy(obj, vfxReviveDuration);
      }
    }

    /// <summary>
    /// Consumes one revival from the stacked bonus, so the next RebuildStat does not restore it,
    /// and one from the live stat. A stacked value of 2 becomes 1, and a value of 1 is removed. The
    /// revive animation then runs as a coroutine on Character.
    /// </summary>
    public void Revive()
    {
      _isReviving = true;
      var index = _stackedBonuses.FindIndex(powerUp => powerUp.powerupStatID == PowerUpStatID.Revival);

      if (index != -1)
      {
        var bonus = _stackedBonuses[index];
        bonus.value -= 1;
        if (bonus.value > 0)
        {
          _stackedBonuses[index] = bonus;
        }
        else
        {
          _stackedBonuses.Remove(_stackedBonuses[index]);
        }
      }

      _characterStat.revival -= 1;
      var character = weaponParentTransform.GetComponent<Character>();
      StartCoroutine(character.Revive());
      Debug.Log("Hero Revive");
    }

    #region HP And Resource Management

    /// <summary>
    /// Heals by hp times the source's cached multiplier, up to MaxHealth. Anything above the cap
    /// accumulates as overheal. It refuses while dead or uninitialised, and it refuses every source
    /// except ITEM_ACTIVE when the character forbids regeneration. With health 18 of 20, a heal of
    /// 5 at 0.8 reaches 22, so health becomes 20 with overheal 2. It returns whether health
    /// changed, or true when an overheal number was shown.
    /// </summary>
    public bool RestoreHealthpoint(float hp, bool sfx, bool spawnNumberOnChanges, HealthRestorationSource source,
      bool isHealingEffect = true)
    {
      if (_isHeroDead || !_characterInitialized)
      {
        return false;
      }

      if (_characterData.ForbidRegenHealth && source != HealthRestorationSource.ITEM_ACTIVE)
      {
        return false;
      }

      var healingEffect = isHealingEffect ? GetHealingEffect(source) : 1f;

      var prevHealth = health;
      var additionHealth = health + hp * healingEffect;
      var max = MaxHealth;
      var overheal = 0f;
      health = Mathf.Min(additionHealth, max);
      var changed = Math.Abs(prevHealth - health) > 0.01f;


      if (additionHealth > max)
      {
        overheal = (additionHealth - max);
        _overheal += overheal;
        if (source != HealthRestorationSource.FLOOR_BONUS)
        {
          collectorManager.ProcessEvent(new CollectorEvent
          {
            eventType = CollectorEventType.RUN_RECOVER_LOST,
            value = 1
          });
        }
      }

      eventCharacterHealthUpdated?.Invoke();
      // Reports the floored actual increase, not the requested amount.
      eventCharacterHealed?.Invoke(source, Mathf.Max(0, Mathf.FloorToInt(health - prevHealth)));

      if (sfx)
      {
        _soundPlayer.PlayThrottledSFXSound(GameSoundID.Heal);
      }

      // The nominal heal is shown only when health moved. For characters with the overheal
      // behaviour, an overflow of at least 1 is shown instead.
      if (spawnNumberOnChanges && changed)
      {
        _damageNumberProvider.SpawnHealthNumber(hp * healingEffect);
      }
      else if (_characterData.HasOverhealBehavior && overheal >= 1)
      {
        _damageNumberProvider.SpawnHealthNumber(overheal);
        changed = true;
      }

      return changed;
    }

    /// <summary>
    /// Folds every item behaviour routine into a multiplier starting at 1. Each routine may also
    /// lower the cap passed by ref, and the result is the smaller of the two. The value is cached
    /// per source until RebuildStat or HandleEndLevel clears the cache.
    /// </summary>
    private float GetHealingEffect(HealthRestorationSource restorationSource)
    {
      if (_healingEffects.ContainsKey(restorationSource))
      {
        return _healingEffects[restorationSource];
      }

      var healingEffect = 1f;
      var maximumHealingReduction = float.MaxValue;
      foreach (var item in inventoryGrid.AllInstancedItems())
      {
        if (item.ItemData.behaviourRoutines != null && item.ItemData.behaviourRoutines.Count > 0)
        {
          foreach (var behaviorRoutine in item.ItemData.behaviourRoutines)
          {
            healingEffect =
              behaviorRoutine.ResolveHealingEffect(item, restorationSource, healingEffect,
                ref maximumHealingReduction);
          }
        }
      }

      healingEffect = Mathf.Min(healingEffect, maximumHealingReduction);
      _healingEffects.Add(restorationSource, healingEffect);
      return healingEffect;
    }

    /// <summary>
    /// Sets health to hp, capped at MaxHealth, instead of subtracting, so callers pass the new
    /// health value.
    /// </summary>
    public void ReduceHealthPoint(float hp)
    {
      health = Mathf.Min(hp, MaxHealth);
      eventCharacterHealthUpdated?.Invoke();
      _inventoryManager.SetStatFlicker("currentHealth");
    }

    /// <summary>
    /// Revivals are stacked as a bonus, so they enter the stat on the next RebuildStat. The stat
    /// row flickers only if the stat list includes "revival".
    /// </summary>
    public void AddRevival(int amount)
    {
      var index = _stackedBonuses.FindIndex(powerUp => powerUp.powerupStatID == PowerUpStatID.Revival);
      if (index != -1)
      {
        var bonus = _stackedBonuses[index];
        bonus.value += amount;
        _stackedBonuses[index] = bonus;
      }
      else
      {
        _stackedBonuses.Add(new Powerup
        {
          powerupStatID = PowerUpStatID.Revival, value = amount
        });
      }

      if (_characterStat.GetListStat().Contains("revival"))
      {
        _inventoryManager.SetStatFlicker("revival");
      }
    }

    /// <summary>
    /// The checks run in order: immunity, the post-hit timer, the dodge roll, the damage-taken
    /// buff, attack nullification, shield-item blocking, the shield pool and then health. Each
    /// early return skips the rest.
    /// </summary>
    public void AddDamage(float damage)
    {
      if (_hero.IsInvulnerability)
      {
        return;
      }

      if (_heroInvulnerableTimer > 0f)
      {
        return;
      }

      if (UnityEngine.Random.Range(0f, 1f) < DodgeChance)
      {
        _damageNumberProvider.SpawnDodgedText();
        eventCharacterDodged?.Invoke();
        _soundPlayer.PlayThrottledSFXSound(GameSoundID.Dodge);
        return;
      }

      // A DamageTaken buff of 0.2 turns 10 into 12. A result of 0 or less ends the hit.
      var damageTaken = damage * (1f + _buffManager[BuffManager.BuffID.DamageTaken]);
      if (damageTaken <= 0f)
      {
        return;
      }

      if (_attackNullifyCount > 0)
      {
        _attackNullifyCount--;
        _damageNumberProvider.SpawnNullifiedNumber(0f);
        return;
      }

      // Only the first ready shield player blocks, and a block that absorbs everything ends the
      // hit. Otherwise the rest continues. Blocking 5 of 12 leaves 7.
      if (CheckAttackBlocking(damageTaken, out var reducedDamage, out var blockValue))
      {
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.RUN_BLOCKING,
          value = Mathf.FloorToInt(blockValue),
        });
        if (reducedDamage == 0f)
        {
          _damageNumberProvider.SpawnNullifiedNumber(0f);
          return;
        }

        damageTaken = reducedDamage;
      }

      var incomingDamage = 0f; //the difference between shield and damageTaken
      var damageToHero = false;

      // The shield pool absorbs damage first. When the damage exceeds the pool, the pool is
      // emptied and the excess reaches health, so 7 damage against a pool of 4 sends 3 to health.
      // An emptied pool turns off the shield material emission.
      if (HaveShield && _currentShield > 0)
      {
        if (_currentShield >= damageTaken)
        {
          _currentShield -= damageTaken;
          eventShieldUpdated?.Invoke();
          collectorManager.ProcessEvent(new CollectorEvent
          {
            eventType = CollectorEventType.RUN_BLOCKING,
            value = Mathf.FloorToInt(damageTaken),
          });
        }
        else if (_currentShield < damageTaken)
        {
          incomingDamage = damageTaken - _currentShield;
          _currentShield = 0f;
          damageToHero = true;
          eventShieldUpdated?.Invoke();
          collectorManager.ProcessEvent(new CollectorEvent
          {
            eventType = CollectorEventType.RUN_BLOCKING,
            value = Mathf.FloorToInt(incomingDamage),
          });
        }

        if (HaveShield && _currentShield <= 0)
        {
          weaponParentTransform.GetComponent<Character>()
              .SetMaterialProperty("_ENABLEEMISSIONNOISE2", false);
          SetShieldVFX = false;
        }

        _soundPlayer.PlaySFXSound(GameSoundID.AttackBlockedByShield);
      }
      else
      {
        incomingDamage = damageTaken;
        damageToHero = true;
      }

      health -= incomingDamage;
      // This adds the health lost on this hit. A hit fully absorbed by the shield pool adds
      // nothing.
      _takeDamaged += incomingDamage;

      if (health < 0f)
      {
        health = 0f;
      }

      // The invulnerability period starts after any hit that gets this far, including one fully
      // absorbed by the shield.
      _heroInvulnerableTimer = _gameConfig.heroDamageInvulnerablePeriod;

      // Reports the pre-shield damage, floored. ReportCharacterDamagedToCollector adds it to the
      // floor's damage total.
      eventCharacterHealthReduced?.Invoke(Mathf.FloorToInt(damageTaken));
      eventCharacterHealthUpdated?.Invoke();


      if (damageToHero)
      {
        weaponParentTransform.GetComponent<HeroFlash>().Flash();
      }
      #region Die

      // At 0 health, a death already in progress or a revive in progress ends the hit. With a
      // revival left, the hero locks movement and starts the revive. Without one, the hero dies
      // and the state machine is sent to game over, with a forced change if the normal one is
      // refused.
      if ( health <= 0f)
      {
        if (_isHeroDead || _isReviving)
        {
          return;
        }

        var character = weaponParentTransform.GetComponent<Character>();
        if (_characterStat.revival <= 0)
        {
          _isHeroDead = true;
          eventCharacterDie?.Invoke();
          StartCoroutine(character.Die());
          if (!GameStateMachine.Instance.ChangeState(GameStateMachine.Instance.gameoverState))
          {
            Debug.LogWarning("Can't swich to gameoverState from state " +
                             GameStateMachine.Instance.CurrentStateName());
            GameStateMachine.Instance.ForceChangeState(GameStateMachine.Instance.gameoverState);
          }
        }
        else
        {
          _isReviving = true;
          IsMovementLocked = true;
          weaponParentTransform.GetComponent<HeroFlash>().StopFlash();
          StartCoroutine(character.StartRevive());
        }
      }
      else if (damageToHero)
      {
        _soundPlayer.PlayThrottledSFXSound(GameSoundID.PlayerHurt);
        UpdateAddDamage();
        if (!_heroHurt)
        {
          _heroHurt = damageToHero;
        }
      }
      
      #endregion

      if (feedbackOnGetHit)
      {
        feedbackOnGetHit?.PlayFeedbacks();
      }
    }

    private void UpdateAddDamage()
    {
      foreach (var item in inventoryGrid.AllInstancedItems())
      {
        if (item.ItemData.behaviourRoutines != null && item.ItemData.behaviourRoutines.Count > 0)
        {
          foreach (var behaviorRoutine in item.ItemData.behaviourRoutines)
          {
            behaviorRoutine.OnReceiveDamage(this, this, item);
          }
        }
      }
    }

    #endregion

    #region Animation And Movement

    /// <summary>
    /// Both delegate to HeroMovement, which must be set.
    /// </summary>
    public void DenyHeroMovementSpace(Vector3 position, float radius)
    {
      _heroMovement.DenySpace(position, radius);
    }

    public void ClampHeroMovementSpace(Vector3 position, float radius, float speed)
    {
      _heroMovement.ClampWithinSpace(position, radius, speed);
    }

    #endregion

    #region Audio And Visual

    /// <summary>
    /// Looks up the sound by ID in the character data. A character without that sound plays
    /// nothing.
    /// </summary>
    public void PlayCharacterSound(CharacterSoundID soundID)
    {
      var soundBundle = _characterData.audios.Find(x => x.soundID == soundID);
      if (soundBundle != null)
      {
        _soundPlayer.PlayThrottledSFXSound(soundBundle.bundle);
      }
    }

    public void SetPositionCharacter(Vector3 position)
    {
      _hero.gameObject.transform.position = position;
    }

    #endregion

    /// <summary>
    /// Takes effect on the next RebuildStat.
    /// </summary>
    public void AddPermanentPowerUp(Powerup powerup)
    {
      _stackedBonuses.Add(powerup);
    }

    /// <summary>
    /// Duration is in floors and is decremented in HandleLoadLevel. These power-ups are read
    /// directly by the damage, enemy-amount and elite-count code and by GetRealCharacterStat.
    /// </summary>
    public void AddTemporaryPowerUp(Powerup powerup, int duration)
    {
      _temporalPowerups.Add(new TemporalPowerup
      {
        powerup = powerup, duration = duration
      });
    }

    /// <summary>
    /// The material goes to DataManager immediately. The feedback event fires only if some currency
    /// was already collected in this run, before this amount is added.
    /// </summary>
    public void AddMetaCurrency(int amount, bool isPlayFeedback = false)
    {
      DataManager.Instance.AddMaterial(amount);
      if (isPlayFeedback && metaCurrencyInRun > 0)
      {        
        OnPlayFeedbackMetaCurrencyUpdated?.Invoke();
      }
      metaCurrencyInRun += amount;
      _soundPlayer.PlayThrottledSFXSound(GameSoundID.ScrapCollected);
      eventCharacterMetaCurrencyUpdated?.Invoke(metaCurrencyInRun);
    }

    private IEnumerator ShowGameOverUI()
    {
      yield return new WaitForSeconds(gameoverDelay);
    }

    /// <summary>
    /// The per-type map is summed for the total, and the map is also passed on for the per-type
    /// breakdown.
    /// </summary>
    public void UpdateDamageStatistics(NativeParallelHashMap<int, float> damageMap)
    {
      float damage = 0;
      foreach (var kv in damageMap)
      {
        damage += kv.Value;
      }

      _dpsTracker.AddDamage(damage);
      _dpsTracker.UpdateDamageByType(damageMap);
    }

    public void UpdateDamageStatistics(float damage)
    {
      _dpsTracker.AddDamage(damage);
    }

    public void UpdateStatusEffectInflictStatistic(int inflictedTimes)
    {
      _dpsTracker.AddStatusInflictCount(inflictedTimes);
    }

    /// <summary>
    /// Per-weapon kill counts apply only to weapons in _instancedWeapons. Status kill tallies are
    /// kept only while CheckKillCountByStatus is on, skipping CurseDamageBase, and they refresh the
    /// runtime bonus table when runtime resolvers exist. Each tracked kill may then spawn a gold
    /// drop, sized by elite status, with the weapon's chance.
    /// </summary>
    public void UpdateKillStatistic(NativeParallelHashMap<int, int> killCountByInstanceIDMap,
      NativeList<EnemyKilledData> killTrack, NativeParallelHashMap<int, int> killCountWithStatusData)
    {
      List<Tuple<ItemID, int>> weaponKillCountList = new List<Tuple<ItemID, int>>();
      foreach (var kv in killCountByInstanceIDMap)
      {
        var instancedItem = _instancedWeapons.Find(x => x.InstanceID == kv.Key);
        if (instancedItem != null)
        {
          instancedItem.KillCount += kv.Value;
          weaponKillCountList.Add(new Tuple<ItemID, int>(instancedItem.ItemData.ItemID, kv.Value));
        }
      }

      if (killCountWithStatusData.ContainsKey(10)) //kill with bullet-curse
      {
        _dpsTracker.AddKillCountWithStatusEffect(killCountWithStatusData[10]);
      }

      if (CheckKillCountByStatus)
      {
        foreach (var statusData in killCountWithStatusData)
        {
          var key = (StatusEffectID)Enum.ToObject(typeof(StatusEffectID), statusData.Key);
          if (key == StatusEffectID.CurseDamageBase) continue;

          if (_killCountWithStatusData.ContainsKey(key))
          {
            _killCountWithStatusData[key] += statusData.Value;
          }
          else
          {
            _killCountWithStatusData.Add(key, statusData.Value);
          }
        }

        if (_bonusPowerUpRuntimeProvider.DynamicResolverRunTime.Count > 0)
        {
          _bonusPowerUpRuntimeProvider.UpdateBonusTable(_characterData, _characterStat, false);
          eventCharacterHealthUpdated?.Invoke();
          eventCharacterStatUpdated?.Invoke(CharacterStat);
        }
      }

      foreach (var data in killTrack)
      {
        var weaponPlayerIndex = _weaponPlayers.FindIndex(x => x.InstancedItem.InstanceID == data.instancedID);
        if (weaponPlayerIndex != -1 &&
            random.NextFloat(0f, 1f) < _weaponPlayers[weaponPlayerIndex].ChanceDropMoreGoldWhenKill())
        {
          _impactSpawner.SpawnImpacts(new ImpactPoint
          {
            impactType = data.isElite ? ImpactType.GenerateGoldOnKillBigEnemy : ImpactType.GenerateGoldOnKillSmallEnemy,
            location = data.position
          });
        }
      }

      _dpsTracker.UpdateWeaponKillCount(weaponKillCountList);
    }

    /// <summary>
    /// Activates the first ready shield player and reduces the damage by its block value. Blocking
    /// 5 of 12 leaves 7 with a block value of 5. Against 4 damage, nothing is left and the block
    /// value reports the full 4.
    /// </summary>
    public bool CheckAttackBlocking(float damage, out float reducedDamage, out float blockValue)
    {
      reducedDamage = damage;
      blockValue = 0.0f;
      foreach (var weaponPlayer in _weaponPlayers)
      {
        if (weaponPlayer is StandardShieldPlayer shieldPlayer)
        {
          if (weaponPlayer.IsReady)
          {
            weaponPlayer.Activate();
            reducedDamage = Mathf.Max(0, damage - shieldPlayer.BlockValue);
            blockValue = reducedDamage == 0f ? damage : shieldPlayer.BlockValue;
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Gold-generating procs spawn gold impacts at the proc position. Every other proc goes to the
    /// weapon player with the matching instance ID. Procs with no matching player are dropped.
    /// </summary>
    public void DispatchProcEffects(NativeList<ProcPoint> procPoints)
    {
      foreach (var procPt in procPoints)
      {
        var itemPlayer = _weaponPlayers.Find(x => x.InstancedItem.InstanceID == procPt.instanceID);
        if (itemPlayer != null)
        {
          if (procPt.itemGivingOnHitID != ItemGivingOnHitID.None)
          {
            if (procPt.itemGivingOnHitID == ItemGivingOnHitID.GenerateGold)
              _impactSpawner.SpawnImpacts(new ImpactPoint
              {
                impactType = ImpactType.GenerateGoldOnHit,
                location = procPt.position
              });

            if (procPt.itemGivingOnHitID == ItemGivingOnHitID.GenerateGoldOnKillingMarkedEnemy)
              _impactSpawner.SpawnImpacts(new ImpactPoint
              {
                impactType = ImpactType.GenerateGoldOnKillingMarkedEnemy,
                location = procPt.position
              });
          }
          else
          {
            itemPlayer.HandleProc(procPt);
          }
        }
      }
    }

    /// <summary>
    /// Life-steal data is ignored when the character forbids life steal. A successful roll raises
    /// eventCharacterLifeLeech with the source instance ID, which drives BonusGoldLifeLeech and the
    /// collector report.
    /// </summary>
    public void UpdateHitStatistic(int hitCount, NativeParallelHashSet<LifeStealData> lifeStealData)
    {
      if (lifeStealData.Count() > 0 && !_characterData.ForbidLifeSteal &&
          _lifeStealTracker.TryLifeSteal(lifeStealData, out var lifeStealToRecover))
      {
        if (lifeStealToRecover >= 0)
        {
          eventCharacterLifeLeech?.Invoke(lifeStealToRecover);
        }
      }

      if (hitCount > 0)
      {
        _soundPlayer.PlayThrottledSFXSound(GameSoundID.HitSolidSmall);
      }
    }

    /// <summary>
    /// Index 0 requests the light feedback and index 1 the heavy one, and both can play in one
    /// call.
    /// </summary>
    public void Shake(NativeArray<bool> shakeMask)
    {
      if (_cameraShake.Value < 1) return;
      if (shakeMask[0])
      {
        feedbackHitEnemy.PlayFeedbacks();
      }

      if (shakeMask[1])
      {
        feedbackHeavyHitEnemy.PlayFeedbacks();
      }
    }
    
    public void ShakeSingle(ShakeType shakeType)
    {
      if (_cameraShake.Value < 1) return;
      switch (shakeType)
      {
        case ShakeType.Light:
          feedbackHitEnemy.PlayFeedbacks();
          break;
        case ShakeType.Heavy:
          feedbackHeavyHitEnemy.PlayFeedbacks();
          break;
      }
    }

    private void Start()
    {
    }

    /// <summary>
    /// Resets the stat and health and removes the weapons. It then drops the hero references and
    /// clears _characterInitialized, which stops Update and blocks heals until the next character
    /// load. A run that ended in death reports PLAY_FAIL.
    /// </summary>
    private void HandleRunEnd()
    {
      _characterStat.CopyStats(_characterData.stat);
      Health = MaxHealth;
      eventCharacterHealthUpdated?.Invoke();
      ClearWeaponPlayers();
      weaponParentTransform = null;
      _heroMovement = null;
      _hero = null;
      _mountingManager = null;
      _anchoringManager = null;
      _weaponContainerTransform = null;
      _characterInitialized = false;

      _killCountWithStatusData.Clear();
      _bonusPowerUpRuntimeProvider.ClearPowerUpBonus(_characterStat);
      _debuffManager.ClearDeBuff();

      if (_isHeroDead)
      {
        collectorManager.ProcessEvent(new CollectorEvent
        {
          eventType = CollectorEventType.PLAY_FAIL,
          value = 1
        });
      }
    }

    private void InvokeCharacterBehaviourReady()
    {
      var characterData = TAGameManager.Instance.CurrentCharacterData;
      foreach (var behavior in characterData.behaviors)
      {
        behavior.OnCharacterAndWeaponsReady(this);
      }
    }

    /// <summary>
    /// The order matters: the grid is reset before the character reads it, InitializeCharacter sets
    /// _characterStat before Reset reads goldStart, and the actions are set up before weapons load
    /// one frame later in SetupWeapon. CreateLevelLandmark fills landmarks only while
    /// _characterInitialized is true, and this call comes before the flag is set below.
    /// </summary>
    public void HandleCharacterLoaded()
    {
      inventoryGrid.ReInitialize();
      InitializeCharacter();
      Reset();
      CreateLevelLandmark();
      SetupActions();

      ClearWeaponPlayers();
      StartCoroutine(SetupWeapon(0f));

      _isActionLocked = false;
      //one more clean before run
      _characterInitialized = true;
      _killCountWithStatusData.Clear();
      _bonusPowerUpRuntimeProvider.ClearPowerUpBonus(_characterStat);
    }

    /// <summary>
    /// Runs the full character load and additionally resets the floor flags. Item level-start
    /// routines wait until the starting items are in place.
    /// </summary>
    public void HandleRunStart()
    {
      HandleCharacterLoaded();
      _movedOnFloor = false;
      _hasDashedOnFloor = false;
      _handledEndLevel = false;
      StartCoroutine(HandleInstancedItemRoutineOnRunStartDelay());
    }

    /// <summary>
    /// Waits until SetupWeapon marks the starting items as placed, then one more frame, so that the
    /// first level-start routines see the full inventory.
    /// </summary>
    private IEnumerator HandleInstancedItemRoutineOnRunStartDelay()
    {
      //wait for other runStart event before start activating item behavior in first run.
      if (!_initialItemSetup)
      {
        while (!_initialItemSetup)
        {
          yield return null;
        }
      }
      yield return null;
      HandleInstancedItemRoutineOnLevelStart();
    }

    private void SetupActions()
    {
      foreach (var action in characterActions)
      {
        action.action.ActionID = action.actionID;
        CoreLifetimeScope.SharedContainer.Inject(action.action);
        action.action.Setup();
      }
    }

    /// <summary>
    /// Nothing happens while actions are locked. The action must be activable, completed and off
    /// cooldown.
    /// </summary>
    private void ActivateAction(CharacterActionID actionID)
    {
      if (_isActionLocked)
      {
        return;
      }

      var actionDef = characterActions.Find(x => x.actionID == actionID);
      if (actionDef != null && actionDef.action.IsActivable() && actionDef.action.IsCompleted() &&
          !actionDef.action.IsInCooldown())
      {
        actionDef.action.Activate();
      }
    }

    private void ReloadActions()
    {
      foreach (var action in characterActions)
      {
        action.action.Reload();
      }
    }


    /// <summary>
    /// Waits one frame, or the given delay, and then until the ECS world exists, because the hero
    /// collider is an entity. Starting items are inserted only if an InventoryGridHelper is
    /// present. _initialItemSetup is set either way, which releases the run-start coroutine.
    /// </summary>
    private IEnumerator SetupWeapon(float delayTime)
    {
      if (delayTime == 0)
      {
        yield return null;
      }
      else
      {
        yield return new WaitForSeconds(delayTime);
      }

      while (!TAGameManager.Instance.IsECSWorldInitialized)
      {
        yield return null;
      }

      InstantiateHeroCollider();
      
      var helper = FindObjectOfType<InventoryGridHelper>();
      if (helper)
      {
        if (_gameConfig.useStartingSelectOption)
        {
          SetupItemUseStartingSelection(helper);
        }
        else
        {
          SetupItemNotUseStartingSelection(helper);
        }
      }

      _initialItemSetup = true;

      InvokeCharacterBehaviourReady();
    }

    /// <summary>
    /// Mount capacity counts the extra starting weapons plus one for a stored starter selection, or
    /// plus one for the default selection when none is stored. The weapon tier is NORMAL raised by
    /// the stat's starting bonus and capped at MaxTier. A stored weapon of ItemID.TimeToTakeRest or
    /// a stored item of ItemID.EmptyStarterStuff adds nothing. Shortcut-weapon perks are added only
    /// when some weapon is counted, and items with a fixed tier keep it.
    /// </summary>
    private void SetupItemUseStartingSelection(InventoryGridHelper helper)
    {
      var weaponCount = _characterData.extraStartingWeapons.Count;
      var hasStarterSelection = DataManager.Instance.TryGetStarterSelectionData(
        _characterData.characterID,
        out var characterStarterSelectionData);

      var isStarterSelectionDataEmpty = false;
      if (hasStarterSelection)
      {
        weaponCount++;
      }

      if (!hasStarterSelection && _characterData.startingWeaponsSelection.Count > 0)
      {
        weaponCount++;
        isStarterSelectionDataEmpty = true;
      }

      _mountingManager.ConfigureCapacity(weaponCount);

      var tier = (ItemRarity) (ItemRarity.NORMAL + _characterStat.weaponTierStartingBonus);
      if (tier > InstancedItem.MaxTier()) tier = InstancedItem.MaxTier();

      var itemIds = new List<(ItemID, ItemRarity)>();

      if (weaponCount > 0)
      {
        itemIds.AddRange(_characterData.extraStartingWeapons
            .Select(x => (x, tier)).ToList());

        if (isStarterSelectionDataEmpty)
        {
          itemIds.Add((_characterData.startingWeaponsSelection[0], tier));
        }
        else if (hasStarterSelection)
        {
          if (characterStarterSelectionData.weaponID != ItemID.TimeToTakeRest)
            itemIds.Add((characterStarterSelectionData.weaponID, tier));
        }

        foreach (var perk in _characterData.perks)
        {
          if (perk.perkType == CharacterPerk.PerkType.STARTING_SHORTCUT_WEAPON)
          {
            itemIds.Add((perk.itemID, perk.rarityValue));
          }
        }
      }

      if (_characterData.extraStartingItems.Count > 0)
      {
        itemIds.AddRange(_characterData.extraStartingItems
            .Select(x => (x, ItemRarity.NORMAL)).ToList());
      }

      if (hasStarterSelection)
      {
        if (characterStarterSelectionData.itemID != ItemID.EmptyStarterStuff)
        {
          var rarity = ItemRarity.NORMAL;
          var item = inventoryItemManifest.GetItem(characterStarterSelectionData.itemID);
          if (item != null && item.tierSetting.fixedTierItem)
          {
            rarity = item.tierSetting.fixedTier;
          }

          itemIds.Add((characterStarterSelectionData.itemID, rarity));
        }
      }
      else if (_characterData.startingItemsSelection.Count > 0)
      {
        var rarity = ItemRarity.NORMAL;
        var item = inventoryItemManifest.GetItem(_characterData.startingItemsSelection[0]);
        if (item != null && item.tierSetting.fixedTierItem)
        {
          rarity = item.tierSetting.fixedTier;
        }

        itemIds.Add((_characterData.startingItemsSelection[0], rarity));
      }

      // The helper places all collected items at once. Weapons are synchronised only when at least
      // one weapon was counted, and that call also resets the mount capacity from the grid.
      helper.InsertItemsSmart(itemIds);

      if (weaponCount > 0)
      {
        SynchronizeWeapons();
      }
    }

    /// <summary>
    /// With starting weapons, it inserts the weapons at the boosted tier, the items at NORMAL and
    /// the shortcut-perk weapons at their own rarity, then synchronises. Without starting weapons,
    /// only the items are inserted, with no shortcut weapons and no synchronisation.
    /// </summary>
    private void SetupItemNotUseStartingSelection(InventoryGridHelper helper)
    {
      if (_characterData.startingWeapons.Count > 0)
      {
        _mountingManager.ConfigureCapacity(_characterData.startingWeapons.Count);


        var tier = (ItemRarity) (ItemRarity.NORMAL + _characterStat.weaponTierStartingBonus);
        if (tier > InstancedItem.MaxTier()) tier = InstancedItem.MaxTier();

        var itemIds = _characterData.startingWeapons
            .Select(x => (x, tier))
            .Concat(_characterData.startingItems.Select(x => (x, ItemRarity.NORMAL)))
            .Concat(_characterData.perks.Where(perk => perk.perkType == CharacterPerk.PerkType.STARTING_SHORTCUT_WEAPON).Select(
              x => (x.itemID, x.rarityValue))).ToList();

        helper.InsertItemsSmart(itemIds);

        SynchronizeWeapons();
      }
      else if (_characterData.startingItems.Count > 0)
      {
        var itemIds = _characterData.startingItems.Select(x => (x, ItemRarity.NORMAL)).ToList();

        helper.InsertItemsSmart(itemIds);
      }
    }

    /// <summary>
    /// recovery × regenIncrease is HP per minute, spread over frames, so 6 × 10 gives 1 HP per
    /// second. Fractions accumulate and only whole points are applied. While the character forbids
    /// regeneration, the accumulator keeps growing but is not applied. Overflow adds to overheal
    /// and reports RUN_RECOVER_LOST.
    /// </summary>
    private void RecoveryHP()
    {
      if (_characterStat.recovery <= 0 || Time.deltaTime <= 0f || _isHeroDead)
      {
        return;
      }

      var regainedHealth = _characterStat.recovery *
                           statScalingConfig.regenIncrease / 60f
                           * Time.deltaTime;

      var healingEffect = GetHealingEffect(HealthRestorationSource.CHARACTER_REGEN);

      _regeneratedHealth += regainedHealth * healingEffect;

      var additionalHealth = Mathf.FloorToInt(_regeneratedHealth);
      if (additionalHealth > 0 && _characterData.ForbidRegenHealth == false)
      {
        var prevHealth = health;
        var additionHealth = health + additionalHealth;
        var max = MaxHealth;
        health = Mathf.Min(additionHealth, max);
        _regeneratedHealth -= additionalHealth;

        var overflowed = 0f;
        if (additionHealth > max)
        {
          overflowed = additionHealth - max;
          _overheal += overflowed;
          collectorManager.ProcessEvent(new CollectorEvent
          {
            eventType = CollectorEventType.RUN_RECOVER_LOST,
            value = 1
          });
        }

        eventCharacterHealthUpdated?.Invoke();
        eventCharacterHealed.Invoke(HealthRestorationSource.CHARACTER_REGEN,
          Mathf.Max(Mathf.FloorToInt(health - prevHealth), 0));
      }
    }

    /// <summary>
    /// Filled by HandleInstancedItemRoutineOnLevelStart and keyed by item, with one continuous
    /// routine per item.
    /// </summary>
    public Dictionary<InstancedItem, ItemBehaviorRoutine> ListRoutineUpdate => listRoutineUpdate;

    /// <summary>
    /// Frame updates for continuous item routines. They pause while the hero is permanently immune,
    /// which happens in narration and inventory.
    /// </summary>
    private void TriggerProcessUpdateBehavior()
    {
      if (_hero == null) return;
      if (Time.deltaTime <= 0f || _isHeroDead || listRoutineUpdate.Count <= 0 || _hero.PermanentImmunity)
      {
        return;
      }

      foreach (var item in listRoutineUpdate)
      {
        item.Value.OnUpdate(this, this, item.Key);
      }
    }

    /// <summary>
    /// Creates the collider entity only once, from a prefab converted by EntityPropProvider, and
    /// places it at the hero.
    /// </summary>
    private void InstantiateHeroCollider()
    {
      if (heroColliderEntityPrefab == null || heroColliderEntity != Entity.Null) return;
      var prefab = EntityPropProvider.Instance.ConvertEntity(heroColliderEntityPrefab);
      heroColliderEntity = _entityManager.Instantiate(prefab);
      _entityManager.SetComponentData(heroColliderEntity, new Translation
      {
        Value = HeroPosition
      });
    }

    private void UpdateHeroColliderEntity()
    {
      if (heroColliderEntity == Entity.Null) return;
      _entityManager.SetComponentData(heroColliderEntity, new Translation
      {
        Value = HeroPosition
      });
    }

    /// <summary>
    /// Nothing runs before initialisation, after game end, after death or in the tutorial. In
    /// LEVELING and NARRATION, debuffs, the collider, the dash input and the invulnerability timer
    /// advance. Regeneration and item updates need LEVELING and a started game.
    /// </summary>
    private void Update()
    {
      if (!_characterInitialized)
      {
        return;
      }

      if (gameManager.IsGameEnded)
      {
        return;
      }

      if (_isHeroDead)
      {
        return;
      }

      if (TAGameManager.Instance.CurrentMasterGameState == MasterGameState.TUTORIAL)
      {
        return;
      }

      if (GameStateMachine.Instance.IsState(StateID.LEVELING) ||
          GameStateMachine.Instance.IsState(StateID.NARRATION))
      {
        if (gameManager.IsGameStarted && GameStateMachine.Instance.IsState(StateID.LEVELING))
        {
          RecoveryHP();
          TriggerProcessUpdateBehavior();
        }

        _debuffManager.Update(Time.deltaTime);
        if (heroColliderEntity != Entity.Null)
        {
          UpdateHeroColliderEntity();
        }

        // The floor counts as dashed whenever the button is pressed while the stage is ready,
        // whether or not the dash actually activated.
        if (UIGetInputRewired.Instance.GetButtonDown("Skill"))
        {
          ActivateAction(CharacterActionID.DASH);
          if (_stageController.IsReady)
          {
            _hasDashedOnFloor = true;
          }
        }

        if (_heroInvulnerableTimer > 0f)
        {
          _heroInvulnerableTimer -= Time.deltaTime;
        }
      }
    }

    private void OnDestroy()
    {
      _aimingMode.Changed.Unregister(OnAimingModeChange);
      _cameraShake.Changed.Unregister(OnCameraShakeChange);
    }

    /// <summary>
    /// Instantiates the weapon's addressable prefab synchronously under the weapon container, at a
    /// local identity pose. NotifyOnDestroy releases the addressable instance when the object is
    /// destroyed. When the object has an ItemPlayerBase, it gets the item data and the anchor
    /// provider, is injected, is renamed with the instance ID and is passed to the callback. With
    /// emit set, the item is registered through EmitWeaponLoaded. Items that are not weapons are
    /// ignored.
    /// </summary>
    public void LoadWeapon(InstancedItem item, bool emit, Action<ItemPlayerBase> OnLoadeded)
    {
      if (item.ItemData is InventoryWeaponData weaponData)
      {
        var effect = weaponData.playerPrefabRef;
        if (effect == null)
        {
          Debug.LogError("Item not setup: " + weaponData);
          return;
        }

        if (!effect.RuntimeKeyIsValid())
        {
          Debug.LogError("Item not setup runtimeKey: " + weaponData);
          return;
        }


        var thm = effect.InstantiateAsync(_weaponContainerTransform,
          worldPositionStays: false);
        thm.WaitForCompletion();
        var go = thm.Result;

        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        var notify = go.AddComponent<NotifyOnDestroy>();
        notify.AssetReference = effect;
        notify.OnDestroyed += (reference, n) => { Addressables.ReleaseInstance(n.gameObject); };
        var weaponPlayer = go.GetComponent<ItemPlayerBase>();

        if (weaponPlayer)
        {
          weaponPlayer.SetData(item);
          weaponPlayer.SetAnchorProvider(_anchoringManager);

          CoreLifetimeScope.SharedContainer.Inject(weaponPlayer);

          var attackBehavior = go.GetComponent<AttackBehavior>();

          if (attackBehavior)
          {
            CoreLifetimeScope.SharedContainer.Inject(attackBehavior);
          }

          weaponPlayer.gameObject.name += "_" + item.InstanceID;

          if (OnLoadeded != null)
          {
            OnLoadeded(weaponPlayer);
          }
        }

        if (emit)
        {
          EmitWeaponLoaded(item, weaponPlayer);
        }
      }
    }

    /// <summary>
    /// Shuts down and destroys only players that are not already shut down, then empties both lists
    /// before EmitWeaponsCleared clears the mounting slots.
    /// </summary>
    public void ClearWeaponPlayers()
    {
      foreach (var weaponPlayer in _weaponPlayers)
      {
        if (!weaponPlayer.IsShutdown)
        {
          weaponPlayer.Shutdown();
          weaponPlayer.DestroySelf();
        }
      }

      _weaponPlayers.Clear();
      _instancedWeapons.Clear();
      EmitWeaponsCleared();
    }

    /// <summary>
    /// Keeps _instancedWeapons, _weaponPlayers and the mounting manager in step for emitted
    /// weapons.
    /// </summary>
    private void EmitWeaponLoaded(InstancedItem item, ItemPlayerBase itemPlayer)
    {
      _instancedWeapons.Add(item);
      _weaponPlayers.Add(itemPlayer);
      _mountingManager.AddItem(item);
      eventWeaponLoaded?.Invoke(item);
    }

    private void EmitWeaponsCleared()
    {
      // Slots are cleared after player so it does not have invalid weaponPlayer reference
      _mountingManager.ClearSlots();
      eventWeaponsCleared?.Invoke();
    }

    #region Cheat

    /// <summary>
    /// Debug helpers. The weapon helper loads its own item manifest from Resources.
    /// </summary>
    private void TestAddWeapon(ItemID weaponID, ItemRarity tier)
    {
      var itemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
      var weaponData = itemManifest.GetItem(weaponID);
      if (weaponData == null)
      {
        Debug.Log("No such weapon!");
        return;
      }

      var instancedWeapon = new InstancedItem(weaponData, tier);
      LoadWeapon(instancedWeapon, true, null);
    }

    private void TestClearWeaponPlayer()
    {
      ClearWeaponPlayers();
    }

    private void InspectStats()
    {
      Debug.Log(JsonUtility.ToJson(_characterStat));
      foreach (var stakedBonus in _stackedBonuses)
      {
        Debug.Log("Stacked Powerup: " + stakedBonus);
      }
    }

    private void InspectSetBonuse()
    {
      _tagBonusProvider.InspectBonuses();
    }

    private void GetCharacterStat(PowerUpStatID powerUpStatID)
    {
      Debug.LogError(_characterStat.GetStatByID(powerUpStatID));
    }
    #endregion

    #region CharacterActionProvider
    //This is for providing Weapon Animation time...mostly
    public float GetTieredValue(List<TieredValue> values, ItemRarity rarity, float defaultValue)
    {
      if (values == null || values.Count == 0)
      {
        return defaultValue;
      }

      var result = values.Find(x => x.tier == rarity);
      if (result != null)
      {
        return result.value;
      }

      var currentTier = (int) rarity - 1;
      while (currentTier >= 0)
      {
        result = values.Find(x => (int) x.tier == currentTier);
        if (result != null)
        {
          return result.value;
        }

        currentTier--;
      }

      return defaultValue;
    }

    /// <summary>
    /// Uses the same fallback as GetTieredValue, but a miss returns a zero block with no scaling
    /// stat. defaultValue is not used.
    /// </summary>
    public TieredBlockValue GetTieredBlock(List<TieredBlockValue> values, ItemRarity rarity, float defaultValue)
    {
      if (values != null && values.Count > 0)
      {
        var result = values.Find(x => x.tier == rarity);
        if (result != null)
        {
          return result;
        }

        var currentTier = (int) rarity - 1;
        while (currentTier >= 0)
        {
          result = values.Find(x => (int) x.tier == currentTier);
          if (result != null)
          {
            return result;
          }

          currentTier--;
        }
      }

      return new TieredBlockValue { tier = ItemRarity.NORMAL, value = 0f, scaleID = PowerUpStatID.Undefined, scale = 0f };
    }

    /// <summary>
    /// Same fallback. A miss returns a NORMAL entry whose base damage is defaultValue and whose
    /// only scaling is a strength scale of 1.
    /// </summary>
    public TieredDamage GetTieredDamage(List<TieredDamage> values, ItemRarity rarity, float defaultValue)
    {
      var result = values.Find(x => x.tier == rarity);
      if (result != null)
      {
        return result;
      }

      var currentTier = (int) rarity - 1;
      while (currentTier >= 0)
      {
        result = values.Find(x => (int) x.tier == currentTier);
        if (result != null)
        {
          return result;
        }

        currentTier--;
      }

      return new TieredDamage()
      {
        tier = ItemRarity.NORMAL,
        baseDamage = defaultValue, strengthScale = 1f, dexterityScale = 0f, magicScale = 0f
      };
    }

    #endregion

    #region IWeaponStatProvider

    public bool IsCombatReady => _stageController.IsReady;

    /// <summary>
    /// The base block plus the resolved scaling stat times the scale, never below the base. With a
    /// base of 5, a stat of 20 and a scale of 0.1, this gives 7. A stat of −100 would give −5,
    /// which rises to 5.
    /// </summary>
    public float GetShieldBlockValue(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
    {
      var tierBlockData = GetTieredBlock(weaponData.blockValues, rarity, 0f);
      float damage = tierBlockData.value;
      if (tierBlockData.scaleID != PowerUpStatID.Undefined)
      {
        var characterValue = _characterStat.GetStatByID(tierBlockData.scaleID);
        characterValue = ResolveDynamic(characterValue, tierBlockData.scaleID);
        damage += characterValue * tierBlockData.scale;
      }

      return Mathf.Max(damage, tierBlockData.value);
    }

    public float GetWeaponDamage(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
    {
      TieredDamage tierDamageData =
          GetTieredDamage(weaponData.damage, rarity, 1.0f);

      return CalcWeaponDamage(weaponData, instancedItem, tierDamageData);
    }

    public float GetWeaponSecondDamage(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
    {
      TieredDamage tierDamageData =
          GetTieredDamage(weaponData.secondaryDamage, rarity, 0f);

      return CalcWeaponDamage(weaponData, instancedItem, tierDamageData, true);
    }

    /// <summary>
    /// Builds damage in stages. First the tier's base damage plus the three power stats, each times
    /// its scale and its config increase. Then additional stat scaling, item flat bonuses,
    /// primary-only dynamic damage, the item's damage bonus, the percent reduction, the character
    /// damage multiplier and the per-kill bonus, and finally a multiplier from dynamic and
    /// temporary bonuses. For example, a base of 10 with MeleePower 20, a strength scale of 1 and
    /// an increase of 0.5 gives 20 before the later stages.
    /// </summary>
    private float CalcWeaponDamage(InventoryWeaponData weaponData, InstancedItem instancedItem, TieredDamage damageControl, bool secondDamage = false)
    {
      var damage = damageControl.baseDamage;
      var currentDamageControl = damageControl.CloneMinimal();
      if (instancedItem.DynamicTieredDamage.Count > 0)
      {
        // The item's dynamic tier scales are summed into currentDamageControl, which is used for
        // the three power terms below.
        foreach (var dynDmg in instancedItem.DynamicTieredDamage)
        {
          currentDamageControl.strengthScale += dynDmg.strengthScale;
          currentDamageControl.dexterityScale += dynDmg.dexterityScale;
          currentDamageControl.magicScale += dynDmg.magicScale;
        }
      }

      damage += MeleePower * currentDamageControl.strengthScale * StrengthIncrease;
      damage += ProjectilePower * currentDamageControl.dexterityScale * DexterityIncrease;
      damage += MagicPower * currentDamageControl.magicScale * MagicIncrease;

      if (damageControl.HasAdditionalScale)
      {
        var characterValue = _characterStat.GetStatByID(damageControl.additionalScaleID);
        characterValue = ResolveDynamic(characterValue, damageControl.additionalScaleID);
        damage += characterValue * damageControl.additionalScale;
      }

      if (instancedItem.PowerUps != null)
      {
        // A flat Damage power-up applies to both damage kinds. Without one, SecondaryDamage adds
        // flat damage to secondary damage only, and without either, SecondaryDamagePercent raises
        // secondary damage by that fraction.
        var damageIntIndex = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.Damage);
        if (damageIntIndex != -1)
        {
          damage += instancedItem.PowerUps[damageIntIndex].value;
        }
        else
        {
          var damageSecondIntIndex =
              instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.SecondaryDamage);
          if (damageSecondIntIndex != -1)
          {
            if (secondDamage)
            {
              damage += instancedItem.PowerUps[damageSecondIntIndex].value;
            }
          }
          else
          {
            var damageSecondFloatIndex =
                instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.SecondaryDamagePercent);
            if (damageSecondFloatIndex != -1)
            {
              if (secondDamage)
              {
                damage += damage * instancedItem.PowerUps[damageSecondFloatIndex].value;
              }
            }
          }
        }
      }

      if (!secondDamage && instancedItem.DynamicPowerUps != null)
      {
        foreach (var dynPowerup in instancedItem.DynamicPowerUps)
        {
          if (dynPowerup.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.Damage)
          {
            damage += dynPowerup.dynamicPowerUpResolver.Resolve(this, this, dynPowerup.affectedInstancedItem,
                dynPowerup.sourceInstancedItem);
          }
        }
      }

      damage += instancedItem.DamageBonus;

      // The percent reduction is truncated to an integer. 25 damage with a 10 percent reduction
      // loses 2, not 2.5.
      damage -= (int)(damage * (instancedItem.DamageReduced * 0.01f));

      _characterData.TryGetPerkPowerupBonus(
          ItemStatID.Damage,
          instancedItem,
          weaponData,
          out var mulBonusFlat);

      // Character damage power plus any perk bonus becomes a multiplier. A combined value of 20
      // with an increase of 0.01 multiplies by 1.2.
      damage *= 1f + ResolveDynamic(_characterStat.GetStatByID(PowerUpStatID.BasicDamagePower) + mulBonusFlat,
                    PowerUpStatID.BasicDamagePower) * statScalingConfig.damageIncrease;

      if (instancedItem.DamageBonusPerKill > 0)
      {
        // The per-kill bonus is truncated, so 0.3 per kill over 10 kills adds 3.
        damage += (int)(instancedItem.DamageBonusPerKill * instancedItem.KillCount);
      }

      // IncreaseBasicDamagePower adds its fixed value, IncreaseDamagePowerBonus adds its resolved
      // value, and temporary Damage power-ups add their scaled value. The sum multiplies the final
      // damage, so 0.2 gives 1.2 times.
      var damageBonus = 0f;
      if (instancedItem.DynamicPowerUps != null)
      {
        foreach (var dynPowerup in instancedItem.DynamicPowerUps)
        {
          if (dynPowerup.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.IncreaseBasicDamagePower)
          {
            damageBonus += dynPowerup.dynamicPowerUpResolver.value;
          }
          else if (dynPowerup.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.IncreaseDamagePowerBonus)
          {
            damageBonus += dynPowerup.dynamicPowerUpResolver.Resolve(this, this, dynPowerup.affectedInstancedItem,
                dynPowerup.sourceInstancedItem);
          }
        }
      }

      if (_temporalPowerups.Count > 0)
      {
        foreach (var temporal in _temporalPowerups)
        {
          var powerup = temporal;
          if (powerup.powerup.powerupStatID == PowerUpStatID.Damage)
          {
            damageBonus += powerup.powerup.value * statScalingConfig.damageIncrease;
          }
        }
      }

      return damage * (1 + damageBonus);
    }

    public float GetAppliedDamage(float damage)
    {
      damage *= 1f + ResolveDynamic(_characterStat.damage,
                    PowerUpStatID.Damage) * statScalingConfig.damageIncrease;
      return damage;
    }

    /// <summary>
    /// Adds the live value of every perk resolver bound to this stat and every cached item resolver
    /// that modifies the character stat dynamically. Callers get the current contribution without a
    /// rebuild, and each call resolves all of them again.
    /// </summary>
    public float ResolveDynamic(float statValue, PowerUpStatID statID)
    {
      var converted = statValue;
      foreach (var perk in _characterData.perks)
      {
        if (perk.perkType is CharacterPerk.PerkType.ADD_DYNAMIC_WITH_STATID or CharacterPerk.PerkType.DYNAMIC_POWERUP_CONVERT_BY_STAT)
        {
          if (perk.powerupStatID == statID)
          {
            var value = perk.resolver.Resolve(
                this, this, null, null);
            converted = converted + value;
          }
        }
      }

      foreach (var dyn in _resolverCacheMCSD)
      {
        if (dyn.dynamicPowerUpResolver.powerupStatID == statID)
        {
          var value = dyn.dynamicPowerUpResolver.Resolve(
              this, this, dyn.affectedInstancedItem, dyn.sourceInstancedItem);
          converted = converted + value;
        }
      }

      return converted;
    }

    public float ResolveDynamicArmor()
    {
      return ResolveItemDynamicPowerUp(PowerUpStatID.Armor);
    }

    /// <summary>
    /// Per item, only the first dynamic power-up for the stat is considered, and only if it does
    /// not write into the character stat, since those are already inside the stat.
    /// </summary>
    private float ResolveItemDynamicPowerUp(PowerUpStatID powerupStatID)
    {
      var convertedPowerup = 0f;
      foreach (var item in inventoryGrid.AllInstancedItems())
      {
        if (item.DynamicPowerUps != null)
        {
          var dynamicArmorIndex = item.DynamicPowerUps.FindIndex(x => x.dynamicPowerUpResolver.powerupStatID == powerupStatID);
          if (dynamicArmorIndex != -1 && !item.DynamicPowerUps[dynamicArmorIndex].dynamicPowerUpResolver.ModifyCharacterStat)
          {
            convertedPowerup += item.DynamicPowerUps[dynamicArmorIndex].dynamicPowerUpResolver.Resolve(this, this, item.DynamicPowerUps[dynamicArmorIndex].affectedInstancedItem, item.DynamicPowerUps[dynamicArmorIndex].sourceInstancedItem);
          }
        }
      }

      return convertedPowerup;
    }

    /// <summary>
    /// Matches the life-steal source either to an item's instance ID or, for items with components,
    /// to one of its components. Matching items add their rounded LifeStealWithMoneyGain power-up.
    /// The context power-up of that kind is added for every item in the loop, whether or not it
    /// matched. A positive total goes through AddGold.
    /// </summary>
    private void BonusGoldLifeLeech(int instancedItemID)
    {
      var totalPowerUpValue = 0;
      foreach (var item in inventoryGrid.AllInstancedItems())
      {
        var isSameGroup = false;
        if (item.Components != null && item.Components.Count > 0)
        {
          foreach (var component in item.Components)
          {
            if (component.InstanceID == instancedItemID)
            {
              isSameGroup = true;
              break;
            }
          }
        }
        else if (item.InstanceID == instancedItemID)
        {
          isSameGroup = true;
        }

        if (isSameGroup)
        {
          if (item.PowerUps != null)
          {
            var valueItemPowerup = item.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.LifeStealWithMoneyGain);
            if (valueItemPowerup != -1)
            {
              totalPowerUpValue += Mathf.RoundToInt(item.PowerUps[valueItemPowerup].value);
            }
          }
        }

        if (item.ItemData.contextItemPowerups != null)
        {
          var contextItemPowerup = item.ItemData.contextItemPowerups.FindIndex(x => x.itemStatID == ItemStatID.LifeStealWithMoneyGain);
          if (contextItemPowerup != -1)
          {
            totalPowerUpValue += Mathf.RoundToInt(item.ItemData.contextItemPowerups[contextItemPowerup].value);
          }
        }
      }

      if (totalPowerUpValue > 0)
      {
        AddGold(totalPowerUpValue);
      }
    }

    /// <summary>
    /// Uses the keyed secondary attack speed when the weapon has one. Otherwise it logs a warning
    /// and falls back to the primary speed.
    /// </summary>
    public float GetWeaponAttackSecondarySpeed(InventoryWeaponData weaponData, ItemRarity rarity,
      InstancedItem instancedItem)
    {
      if (InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, rarity,
        ItemStatID.AttackSpeed, out var baseAttackSpeed))
      {
        return _CalculateRealAttackSpeed(weaponData, instancedItem, baseAttackSpeed);
      }

      Debug.LogWarning("Weapon does not have secondary attack speed:" + weaponData);
      return GetWeaponAttackSpeed(weaponData, rarity, instancedItem);
    }

    /// <summary>
    /// With the slowest-weapon perk and a cached slowest weapon, every weapon uses that weapon's
    /// tier speed and its bonuses.
    /// </summary>
    public float GetWeaponAttackSpeed(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
    {
      if (AllWeaponUsesAttackSpeedOfTheSlowestWeapon && _slowestWeaponCached != null)
      {
        var data = _slowestWeaponCached.ItemData as InventoryWeaponData;
        var slowestTierData =
            GetTieredValue(data.attackSpeed, _slowestWeaponCached.Rarity, 1f);

        return _CalculateRealAttackSpeed(data, _slowestWeaponCached,
          slowestTierData);
      }

      var tierWeaponData =
          GetTieredValue(weaponData.attackSpeed, rarity, 1f);
      return _CalculateRealAttackSpeed(weaponData, instancedItem, tierWeaponData);
    }

    /// <summary>
    /// Sums the item's percent bonuses and adds the resolved character attack speed. That total is
    /// clamped at −99 so the divisor stays positive. The result is speed × 100 / (100 + percent),
    /// so a speed of 1.2 at +20 percent gives 1.0. The result is floored at minAttackSpeed when the
    /// speed exceeds the hyper-fast threshold, and at minAttackSpeedForHyperFastWeapon otherwise.
    /// </summary>
    private float _CalculateRealAttackSpeed(InventoryWeaponData weaponData, InstancedItem instancedItem, float speed)
    {
      var sumB = 0f;

      sumB += instancedItem.AttackSpeedBonus;
      if (instancedItem.PowerUps != null)
      {
        var powerupIndex =
          instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.AttackSpeed);
        if (powerupIndex != -1)
        {
          sumB += instancedItem.PowerUps[powerupIndex].value;
        }
      }

      if (_characterData.TryGetPerkPowerupBonus(
          ItemStatID.AttackSpeed,
          instancedItem,
          weaponData,
          out var flat))
      {
        sumB += flat;
      }
      if (instancedItem.DynamicPowerUps != null)
      {
        foreach (var dynPowerup in instancedItem.DynamicPowerUps)
        {
          if (dynPowerup.dynamicPowerUpResolver.itemStatID == ItemStatID.IncreaseWeaponSpeed)
          {
            sumB += dynPowerup.dynamicPowerUpResolver.Resolve(this, this, dynPowerup.affectedInstancedItem, dynPowerup.sourceInstancedItem);
          }
        }
      }

      if (weaponData.attackSpeedBonusPerKill > 0)
      {
        sumB += (int)(weaponData.attackSpeedBonusPerKill * instancedItem.KillCount);
      }

      var characterAttackSpeedPercent =
          ResolveDynamic(_characterStat.attackSpeed, PowerUpStatID.Attackspeed) + sumB;
      if (characterAttackSpeedPercent < -99f)
      {
        characterAttackSpeedPercent = -99f;
      }

      return Mathf.Max(((speed * 100f) / (100f + characterAttackSpeedPercent)), speed > statScalingConfig.hyperFastWeaponSpeedThreshold ? statScalingConfig.minAttackSpeed : statScalingConfig.minAttackSpeedForHyperFastWeapon);
    }

    /// <summary>
    /// Each weapon beyond the first shortens the delay by one step, down to the minimum. With a
    /// maximum of 0.5 and a step of 0.1, three weapons give 0.3.
    /// </summary>
    public float GetWeaponTargetFindingDelay(InventoryWeaponData weaponData, ItemRarity rarity)
    {
      var delayConfig = _gameConfig.proximitySpotFindingDelay;
      return Mathf.Max(delayConfig.min, delayConfig.max - (WeaponCount - 1) * delayConfig.reduceStep);
    }

    /// <summary>
    /// The tier range, defaulting to 20, plus flat item, perk and dynamic bonuses plus the
    /// character's range times its increase, then scaled by 0.1. 20 plus 10 at an increase of 1
    /// gives 3.
    /// </summary>
    public float GetWeaponRange(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
    {
      var distance = GetTieredValue(weaponData.range, rarity, 20f);
      if (instancedItem.PowerUps != null)
      {
        var powerupIndex = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.Distance);
        if (powerupIndex != -1)
        {
          distance = distance + instancedItem.PowerUps[powerupIndex].value;
        }
      }

      if (_characterData.TryGetPerkPowerupBonus(
          ItemStatID.Distance,
          instancedItem,
          weaponData,
          out var flat))
      {
        distance += flat;
      }
      

      if (instancedItem.DynamicPowerUps != null)
      {
        foreach (var dynPowerup in instancedItem.DynamicPowerUps)
        {
          if (dynPowerup.dynamicPowerUpResolver.itemStatID == ItemStatID.Distance)
          {
            distance += dynPowerup.dynamicPowerUpResolver.Resolve(this, this, dynPowerup.affectedInstancedItem, dynPowerup.sourceInstancedItem);
          }
        }
      }

      return (distance + _characterStat.range * statScalingConfig.rangeIncrease) * 0.1f;
    }

    public float GetWeaponKnockback(InventoryWeaponData weaponData, ItemRarity rarity)
    {
      return GetTieredValue(weaponData.knockback, rarity, 0f) +
             _characterStat.knockback * statScalingConfig.knockbackIncrease;
    }

    public float GetWeaponAreaOfEffect(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
    {
      var aoe = GetTieredValue(weaponData.areaOfEffect, rarity, 0f);
      if (instancedItem.PowerUps != null)
      {
        var powerupIndex = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.AreaOfEffect);
        if (powerupIndex != -1)
        {
          aoe = aoe + instancedItem.PowerUps[powerupIndex].value;
        }
      }

      return aoe + _characterStat.areaOfEffect * statScalingConfig.areaOfEffectIncrease;
    }

    public float GetWeaponCritChance(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
    {
      var value = GetTieredValue(weaponData.critChance, rarity, 0f);
      _characterData.TryGetPerkPowerupBonus(
        ItemStatID.CriticalHitChance,
        instancedItem,
        weaponData,
        out var mulBonusFlat);

      return value + (_characterStat.critChance + mulBonusFlat) * statScalingConfig.critChanceIncrease;
    }

    /// <summary>
    /// The tier modifier defaults to 1, so a weapon with no entry keeps the base modifier plus
    /// character, item and dynamic bonuses.
    /// </summary>
    public float GetWeaponCritModifier(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
    {
      var final = _characterStat.critModifier * statScalingConfig.critModifierIncrease +
                  GetTieredValue(weaponData.critModifier, rarity, 1f);
      if (instancedItem.PowerUps != null)
      {
        var powerupIndex =
          instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.CriticalHitBonus);
        if (powerupIndex != -1)
        {
          final = final + instancedItem.PowerUps[powerupIndex].value;
        }
      }

      if (instancedItem.DynamicPowerUps != null)
      {
        foreach (var dynPowerup in instancedItem.DynamicPowerUps)
        {
          if (dynPowerup.dynamicPowerUpResolver.itemStatID == ItemStatID.CriticalHitBonus)
          {
            final += dynPowerup.dynamicPowerUpResolver.Resolve(this, this, dynPowerup.affectedInstancedItem, dynPowerup.sourceInstancedItem);
          }
        }
      }

      return final;
    }

    public bool UseCharacterStatPierceDamage
    {
      get
      {
        return _characterStat.GetStatByID(PowerUpStatID.PierceDamageReduction) != 0;
      }
    }

    /// <summary>
    /// A non-zero character stat overrides the item values, so 25 gives 0.25. Otherwise the config
    /// value plus item pierce power-ups is converted from percent.
    /// </summary>
    public float GetWeaponPierceDamageReduce(InstancedItem instancedItem)
    {
      if (UseCharacterStatPierceDamage)
      {
        return _characterStat.GetStatByID(PowerUpStatID.PierceDamageReduction) / 100f;
      }
      var value = statScalingConfig.pierceDamageReduce;
      foreach (var item in instancedItem.PowerUps)
      {
        if (item.itemStatID == ItemStatID.PierceDamageReduction)
        {
          value += item.value;
        }
      }

      return value / 100f;
    }

    /// <summary>
    /// Tier life steal plus the item power-up and dynamic resolvers. Perk and character life steal
    /// are scaled by the config's life-steal increase, and the item values are not.
    /// </summary>
    public float GetWeaponLifeStealChance(InventoryWeaponData weaponData, ItemRarity rarity,
      InstancedItem instancedItem)
    {
      var value = GetTieredValue(weaponData.lifeSteal, rarity, 0f);
      if (instancedItem.PowerUps != null)
      {
        var powerupIndex = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.LifeSteal);
        if (powerupIndex != -1)
        {
          value = value + instancedItem.PowerUps[powerupIndex].value;
        }
      }

      if (_characterData.TryGetPerkPowerupBonus(
          ItemStatID.LifeSteal,
          instancedItem,
          weaponData,
          out var flat))
      {
        value += flat * statScalingConfig.lifeStealChanceIncrease;
      }
      

      if (instancedItem.DynamicPowerUps != null)
      {
        foreach (var dynPowerup in instancedItem.DynamicPowerUps)
        {
          if (dynPowerup.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.LifeSteal)
          {
            value += dynPowerup.dynamicPowerUpResolver.Resolve(this, this, dynPowerup.affectedInstancedItem, dynPowerup.sourceInstancedItem);
          }
        }
      }

      return value + ResolveDynamic(_characterStat.lifeSteal, PowerUpStatID.LifeSteal) *
             statScalingConfig.lifeStealChanceIncrease;
    }

    public SplineShapeData GetSplineShapeData(SplineShapeID splineShapeID)
    {
      return weaponSplineShapeManifest.GetSplineShapeData(splineShapeID);
    }

    public Transform GetWeaponSplineContainer()
    {
      return weaponSplineContainerTransform;
    }

    public void ItemActionBegin(InstancedItem item)
    {
      _mountingManager.HideItem(item);
    }

    public void ItemActionEnd(InstancedItem item)
    {
      _mountingManager.ShowItem(item);
    }

    public IMountingSlot GetMountingSlot(InstancedItem item)
    {
      return _mountingManager.GetSlot(item);
    }

    public void ItemPlayStatusChanged(InstancedItem item, ItemPlayStatus status)
    {
      _mountingManager.UpdateItemStatus(item, status);
    }

    /// <summary>
    /// Only the instance power-ups and dynamic resolvers are returned. The item-data list from the
    /// grid is discarded.
    /// </summary>
    public void GetWeaponPowerUps(InstancedItem instancedItem, out List<ItemPowerUp> itemPowerUps,
      out List<DynamicPowerUpResolverBase> dynamicPowerUps)
    {
      inventoryGrid.GetItemPowerUps(instancedItem, out var instanceItemPowerUps, out var dynamicPowerUps2,
          out var itemPowerUps2);

      itemPowerUps = instanceItemPowerUps;
      dynamicPowerUps = dynamicPowerUps2;
    }

    /// <summary>
    /// The intrinsic projectile count plus any ProjectileCount power-up on the instance.
    /// </summary>
    public float GetWeaponProjectiles(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
    {
      var val = 0f;
      instancedItem.GetIntrinsicStat(ItemStatID.ProjectileCount, out val);
      var itemPowerupValue = 0f;
      if (instancedItem.PowerUps != null)
      {
        var powerupIndex = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.ProjectileCount);
        if (powerupIndex != -1)
        {
          itemPowerupValue += instancedItem.PowerUps[powerupIndex].value;
        }
      }

      return val + itemPowerupValue;
    }

    #endregion

    #region IProximityProvider

    public CharacterStat CharacterStat => _characterStat;

    /// <summary>
    /// PER_FRAME_SMOOTHER_MODE queries without a filter. Other modes pass π/4 and the hero's
    /// position and facing to VectorKit.IsOutOfSight and keep only the locations it does not
    /// reject.
    /// </summary>
    public NativeList<float3> NearestPriorityTargets(int priority, float minDistance, float maxDistance,
      int maxResults = 0, Allocator allocatorType = Allocator.TempJob)
    {
      if (_controlMode == CharacterControlMode.PER_FRAME_SMOOTHER_MODE)
      {
        return ProximitySystem.NearestPriorityTargets(priority, minDistance, maxDistance, null,
          maxResults, allocatorType);
      }

      var pos = HeroPosition3;
      var forward = (float3) HeroTransform.forward;
      return ProximitySystem.NearestPriorityTargets(priority, minDistance, maxDistance,
        twinStickFilter(), maxResults, allocatorType);

      Predicate<float3> twinStickFilter()
      {
        return loc => !VectorKit.IsOutOfSight(pos, forward, loc, (float)Math.PI/4);
      }
    }

    public NativeList<CachedTarget> NearestPriorityCachedTargets(int priority, float minDistance, float maxDistance,
      int maxResults = 0, Allocator allocatorType = Allocator.TempJob)
    {
      if (_controlMode == CharacterControlMode.PER_FRAME_SMOOTHER_MODE)
      {
        return ProximitySystem.NearestPriorityCachedTargets(priority, minDistance, maxDistance,
          null,
          maxResults, allocatorType);
      }

      var pos = HeroPosition3;
      var forward = (float3) HeroTransform.forward;
      return ProximitySystem.NearestPriorityCachedTargets(priority, minDistance, maxDistance,
        twinStickFilter(), maxResults, allocatorType);

      Predicate<float3> twinStickFilter()
      {
        return loc => !VectorKit.IsOutOfSight(pos, forward, loc, (float)Math.PI/4);
      }
    }

    /// <summary>
    /// Scales the radius by the config and caps the spot's life at 80 percent of the cooldown. A
    /// cooldown of 1 gives 0.8 unless the default life is shorter.
    /// </summary>
    public void AddProximitySpot(Vector3 position, float radius, int priority, float maxCooldown)
    {
      var spot = new PrioritySpot
      {
        center = position,
        radius = radius * _gameConfig.proximitySpotScale,
        priority = priority,
        life = Mathf.Min(_gameConfig.proximitySpotDefaultLife, maxCooldown * 0.8f)
      };

      ProximitySystem.AddPrioritySpot(spot);
    }

    public NativeList<Target> NearestTargetsAroundLocation(float3 location, float minRadius, float radius,
      int targetCount)
    {
      // Seeds the random pick from the location itself through VectorKit.GetUSeed.
      return ProximitySystem.GetRandomTargets(VectorKit.GetUSeed(location), location, minRadius, radius, targetCount);
    }

    #endregion

    #region Import Export

    /// <summary>
    /// The inventory points are copied into a new list. Health, bonus inventory points and stats
    /// are not part of the save.
    /// </summary>
    public SerializableGameProgress CreateSaveProgress()
    {
      return new SerializableGameProgress
      {
        inventoryData = inventoryGrid.Serialize(),
        characterData = new SerializableCharacterData
        {
          characterID = _characterData.characterID,
          experience = experience,
          gold = gold,
          metaCurrency = metaCurrencyInRun,
          inventoryPoints = new List<int>(inventoryPoints),
          level = characterLevel
        }
      };
    }

    /// <summary>
    /// Restores the grid before the character values. The shop and temporary-inventory services are
    /// resolved here and reset for the expanded grid.
    /// </summary>
    public void ImportSaveProgress(SerializableGameProgress saveProgress)
    {
      inventoryGrid.Deserialize(saveProgress.inventoryData);
      ImportSaveData(saveProgress.characterData);

      _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
      _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();

      _shopItem3DProvider.ResetPosition();
      _shopItem3DProvider.HandleOnExpansion();
      _inventoryTemporary.ResetTransformPosition();
      _inventoryTemporary.HandleOnExpansion();
    }

    private void ImportSaveData(SerializableCharacterData characterData)
    {
      experience = characterData.experience;
      gold = characterData.gold;
      metaCurrencyInRun = characterData.metaCurrency;
      inventoryPoints.Clear();
      inventoryPoints.AddRange(characterData.inventoryPoints);
      characterLevel = characterData.level;

      eventExperienceUpdated?.Invoke();
      eventCharacterGoldUpdated?.Invoke(gold);
      eventCharacterMetaCurrencyUpdated?.Invoke(metaCurrencyInRun);
      eventInventoryPointsUpdated?.Invoke();
      eventCharacterLevelUpdated?.Invoke();
    }

    #endregion

    public bool IsTwinStickMode => _controlMode == CharacterControlMode.TWIN_STICK_MODE;

    public CharacterControlMode CharacterControlMode => _controlMode;

    /// <summary>
    /// Reads _characterStat for the starting gold, so it must follow InitCharacterData.
    /// </summary>
    public void Reset()
    {
      _tagBonusProvider.Clear();
      _heroInvulnerableTimer = 0f;
      _bonusHealth = 0;
      _attackNullifyCount = 0;

      _overheal = 0f;

      characterLevel = 1;
      experience = 0d;
      inventoryPoints.Clear();

      gold = _characterStat.goldStart;
      goldFractional = 0f;
      metaCurrencyInRun = 0;
      _isHeroDead = false;
      _isMovementLocked = false;
      _bonusInventoryPoint = 0;
      _dodgeTime = 0;
      _dodgeCountPerFloor = 0;

      _initialItemSetup = true;
      _takeDamaged = 0;
      countFloorTakeNoDamage = 0;
      _levelExpModifier = 1;
      _sentCollectorEndLevelEvent = false;
    }

    /// <summary>
    /// An interval perk adds 50 landmarks every step levels starting at step + 1, each worth 1
    /// point, so a step of 5 gives 6, 11, 16 and so on. The passive upgrade read below adds one
    /// landmark per owned level at the rounded passive value, each worth the config's inventory
    /// space count. A missing manifest entry or level 0 adds none.
    /// </summary>
    private void CreateLevelLandmark()
    {
      levelLandmark.Clear();
      if (!_characterInitialized)
      {
        return;
      }

      if (_characterData.HasPerk(CharacterPerk.PerkType.INTERVAL_INVENTORY_POINT_INCREASE, out var perk))
      {
        var step = Mathf.RoundToInt(perk.value);
        var levelMake = step + 1;
        for (var i = 0; i < 50; i++)
        {
          levelLandmark.Add(new LevelLandMark
          {
            level = levelMake,
            inventoryPoint = 1
          });
          levelMake += step;
        }
      }

      var levelBabushkaClownDll = DataManager.Instance.GetCurrentUpgradeLevel(PassiveID.BabushkaClownDoll);
      var valueBase = passiveDataManifest.GetData(PassiveID.BabushkaClownDoll);
      if (valueBase == null)
      {
        return;
      }

      if (levelBabushkaClownDll == 0)
      {
        return;
      }

      for (var i = 1; i <= levelBabushkaClownDll; i++)
      {
        levelLandmark.Add(
          new LevelLandMark
          {
            level = Mathf.RoundToInt(valueBase.GetValuePassive(i)),
            inventoryPoint = _gameConfig.numberInventorySpace
          });
      }
    }

    /// <summary>
    /// Pays every landmark that matches the new level and removes it, so each pays once. The loop
    /// walks backwards so that RemoveAt does not skip entries.
    /// </summary>
    private void AddBonusInventoryPoint()
    {
      if (levelLandmark != null && levelLandmark.Count > 0)
      {
        for (var i = levelLandmark.Count - 1; i >= 0; i--)
        {
          if (levelLandmark[i].level == characterLevel)
          {
            _bonusInventoryPoint += levelLandmark[i].inventoryPoint;
            levelLandmark.RemoveAt(i);
          }
        }
      }
    }
    /// <summary>
    /// Applies and persists the aiming mode, wrapped into the enum's range like the value loaded in
    /// Awake, and notifies listeners.
    /// </summary>
    private void OnAimingModeChange(int value)
    {
      var index = value % Enum.GetValues(typeof(CharacterControlMode)).Length;
      _controlMode = (CharacterControlMode) index;
      eventControlModeUpdated?.Invoke();
      PlayerPrefs.SetInt("AimingMode", index);
      PlayerPrefs.Save();
    }
    
    private void OnCameraShakeChange(int value)
    {
      PlayerPrefs.SetInt("CameraShake", value);
      PlayerPrefs.Save();
    }
    
    /// <summary>
    /// Heals of 0 or less and life-steal heals are not reported.
    /// </summary>
    private void ReportCharacterHealedToCollector(HealthRestorationSource restorationSource, int amount)
    {
      if (amount <= 0)
      {
        return;
      }

      if (restorationSource == HealthRestorationSource.LIFE_STEAL)
      {
        return;
      }

      collectorManager.ProcessEvent(new CollectorEvent
      {
        eventType = CollectorEventType.RUN_HEAL_HERO,
        value = amount
      });
    }

    /// <summary>
    /// Also feeds the floor's damage total that SendEndLevelCollectorEvents checks.
    /// </summary>
    private void ReportCharacterDamagedToCollector(int amount)
    {
      if (amount <= 0)
      {
        return;
      }

      _damageTakenInFloor +=  amount;

      collectorManager.ProcessEvent(new CollectorEvent
      {
        eventType = CollectorEventType.RUN_TAKING_DMG,
        value = amount
      });
    }

    private void ReportCharacterGoldToCollector(int amount)
    {
      if (amount <= 0)
      {
        return;
      }

      collectorManager.ProcessEvent(new CollectorEvent
      {
        eventType = CollectorEventType.COLLECT_GOLD,
        value = amount
      });
    }

    private void ReportCharacterLifestealToCollector(int instanceId)
    {
      collectorManager.ProcessEvent(new CollectorEvent
      {
        eventType = CollectorEventType.RUN_LIFESTEAL,
        value = 1
      });
    }

    /// <summary>
    /// Resets the continuous-update table, then runs every item routine's and dynamic resolver's
    /// level-start hook. Routines that update continuously are registered for
    /// TriggerProcessUpdateBehavior.
    /// </summary>
    private void HandleInstancedItemRoutineOnLevelStart()
    {
      Debug.Log("HandleInstancedItemRoutineOnLevelStart " + _levelSpawner.CurrentLevel);
      listRoutineUpdate.Clear();
      foreach (var item in inventoryGrid.AllInstancedItems())
      {
        if (item.ItemData.behaviourRoutines != null && item.ItemData.behaviourRoutines.Count > 0)
        {
          foreach (var behaviorRoutine in item.ItemData.behaviourRoutines)
          {
            behaviorRoutine.OnLevelStart(item);
            if (behaviorRoutine.IsContinuousUpdating)
            {
              listRoutineUpdate.Add(item, behaviorRoutine);
            }
          }
        }

        if (item.DynamicPowerUps != null && item.DynamicPowerUps.Count > 0)
        {
          foreach (var powerUp in item.DynamicPowerUps)
          {
            powerUp.dynamicPowerUpResolver.OnLevelStart(item);
          }
        }
      }
    }

    #region Shield

    private void SetShieldValue()
    {
      eventCharacterHealthUpdated?.Invoke();
    }

    #endregion

    /// <summary>
    /// Movement counts toward the floor only while the stage is ready.
    /// </summary>
    private void OnCharacterMovement()
    {
      if (_stageController.IsReady)
      {
        _movedOnFloor = true;
      }
    }
    
    public void FadeCharacter(Action completeCallback)
    {
      _hero.FadeCharacter(completeCallback);
    }

    public void ShowCharacter(Action completeCallback)
    {
      _hero.ShowCharacter(completeCallback);
    }

    #region Variables

    private readonly DebuffManager _debuffManager = new DebuffManager();
    private readonly BuffManager _buffManager = new BuffManager();
    private float attractDistanceBase =0.1f;
    /// <summary>
    /// Permanent bonuses that every RebuildStat applies on top of the base stat. Revive, AddRevival
    /// and the per-floor perks change them.
    /// </summary>
    private readonly List<Powerup> _stackedBonuses = new List<Powerup>();
    private readonly List<TemporalPowerup> _temporalPowerups = new List<TemporalPowerup>();
    private float _levelExpModifier = 1;
    /// <summary>
    /// Healing multiplier per restoration source, filled lazily by GetHealingEffect.
    /// </summary>
    private Dictionary<HealthRestorationSource, float> _healingEffects = new Dictionary<HealthRestorationSource, float>();

    #endregion

    public static CharacterManager Instance;
    private CharacterData _characterData;
    private CharacterStat _characterStat;
    private CharacterStatMod _characterStatMod;
    /// <summary>
    /// Holds the emitted weapons' items and is kept in step with _weaponPlayers by
    /// EmitWeaponLoaded. Players added through a callback, such as the shield unit, appear only in
    /// _weaponPlayers.
    /// </summary>
    private List<InstancedItem> _instancedWeapons = new List<InstancedItem>();
    private List<ItemPlayerBase> _weaponPlayers = new List<ItemPlayerBase>();
    private Transform weaponParentTransform;
    private Transform _weaponContainerTransform;
    private Transform weaponSplineContainerTransform;
    private HeroMovement _heroMovement;
    private TagBonusProvider _tagBonusProvider;
    private MountingManager _mountingManager;
    private AnchoringManager _anchoringManager;
    private DPSTracker _dpsTracker;
    private LifeStealTracker _lifeStealTracker;
    private int _bonusInventoryPoint;
    private bool _isHeroDead;
    private bool _isMovementLocked;
    private bool _isActionLocked;
    private float _goldGainModifier;
    private float _experienceGainModifier;
    private float _overheal;
    private bool _initialItemSetup;
    private float _damageTakenInFloor;

    private bool _movedOnFloor;

    /// <summary>
    /// Health lost on the current floor. HandleStartLevel and HandleEndLevel reset it, and
    /// TakeDamagedOnFloor exposes it as an integer.
    /// </summary>
    private float _takeDamaged;
    private bool _heroHurt;
    private int countFloorTakeNoDamage;
    private bool _canPayHpToBuyItem;
    private float _fractionGoldToHp;
    private bool _allWeaponUsesAttackSpeedOfTheSlowestWeapon;
    private InstancedItem _slowestWeaponCached;

    //from reset
    private float _dodgeTime;
    private int _dodgeCountPerFloor;

    //shield
    private float _currentShield;
    /// <summary>
    /// True only while GetRealCharacterStat runs RebuildStat, so the shield keeps its current value
    /// and maximum.
    /// </summary>
    private bool isNotRebuildShield;
    private float _maxShield;

    //revive
    private bool _isHeroReviving;

    private ILevelSpawner _levelSpawner;
    private IStageController _stageController;
    private ISoundPlayer _soundPlayer;
    private IDamageNumberProvider _damageNumberProvider;
    private ICursorManager _cursorManager;
    private IShopItem3DProvider _shopItem3DProvider;
    private IInventoryTemporary _inventoryTemporary;
    private IInventoryManager _inventoryManager;
    private IImpactSpawner _impactSpawner;
    private IMarkedEnemyManager _markedEnemyManager;
    private IBonusPowerUpRuntimeProvider _bonusPowerUpRuntimeProvider;

    //Quick Access
    private URandom random;
    private TAGameManager gameManager;
    private CollectorManager collectorManager;

    private Hero _hero;
    private GameConfig _gameConfig;
    private float _heroInvulnerableTimer;
    private int _levedUpCount;
    private bool _characterInitialized;
    private bool _hasDashedOnFloor;
    private bool _handledEndLevel;
    private bool _sentCollectorEndLevelEvent;
    private GameControlState _inputMode;
    private Vector2 _gamepadAimAxis = Vector2.zero;
    private Vector2 _gamepadAimAxisNormalized;

    private CharacterStatMod _blankStatMod;

    private float health;
    private float _regeneratedHealth;
    private int _attackNullifyCount;
    private int _bonusHealth;
    private double experience;
    /// <summary>
    /// One entry per level gained, holding that level's points. The list is cleared by Reset and
    /// ClearInventoryPoints.
    /// </summary>
    private List<int> inventoryPoints = new List<int>();
    private int characterLevel = 1;
    private int gold;
    /// <summary>
    /// Fractional remainders carried between gold gains and gold-to-HP conversions, so small
    /// fractions add up over time.
    /// </summary>
    private float goldFractional;
    private float goldConvertToHpFractional;
    private float maxHpFractional;
    private int metaCurrencyInRun;
    /// <summary>
    /// Pending bonus inventory point awards by level, built by CreateLevelLandmark and consumed by
    /// AddBonusInventoryPoint.
    /// </summary>
    private List<LevelLandMark> levelLandmark = new List<LevelLandMark>();
    private Dictionary<InstancedItem, ItemBehaviorRoutine> listRoutineUpdate = new Dictionary<InstancedItem, ItemBehaviorRoutine>();
    /// <summary>
    /// Kills per status effect for the run. It is filled only while CheckKillCountByStatus is true
    /// and cleared on load and at run end.
    /// </summary>
    private Dictionary<StatusEffectID, int> _killCountWithStatusData = new Dictionary<StatusEffectID, int>();

    private List<EffectEveryFloorType> _effectEveryFloorTypeCurrent = new List<EffectEveryFloorType>();

    public struct LevelLandMark
    {
      public int level;
      public int inventoryPoint;
    }

    /// <summary>
    /// Item dynamic power-ups that modify the character stat dynamically. RebuildStat rebuilds the
    /// list, and ResolveDynamic adds their values live.
    /// </summary>
    private List<DynamicPowerUpResolverBase> _resolverCacheMCSD = new List<DynamicPowerUpResolverBase>();

    private CharacterControlMode _controlMode;
    private bool _isReviving; 
  }
}
