/*
 * Drives the final boss by pairing an ECS entity, which holds its position, rotation, health and
 * combat flags, with a GameObject model that mirrors that entity every frame. SetUp picks a data
 * entry and behaviour tree, then Start places the entity, spawns the model high above it and
 * tweens it down while the entity is made harmless; the tween's completion turns combat on and
 * sets _initialized. From then on each frame queues UpdateCallBack on the TaskMasterSystem, which
 * copies entity state to the model, health bar and material and watches for death. ShutDown runs
 * once and tears everything down either with a death animation and weapon fall or at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NORDEVEX.FSM;
using VContainer;
using System.Linq;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Entities;
using TrailsFX;
using NodeCanvas.BehaviourTrees;
using MoreMountains.Tools;
using DG.Tweening;
using NORDEVEX.Collector;
using UnityEngine.Animations.Rigging;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace NORDEVEX
{
    public class FinalBossController : BossControllerBase
    {
        [Header("Setup Boss")]
        [SerializeField] private bool useUniqueBossData = false;
        /// <summary>
        /// Candidate data entries; SetUp picks one by index, and GetBossData falls back to entry 0
        /// while no valid index is set.
        /// </summary>
        [SerializeField] private List<FinalBossData> finalBossData;
        [SerializeField] private GameObject finalBossPrefab;
        
        /// <summary>
        /// Ground marker spawned under the model's drop point; only its x and z follow the boss,
        /// and its height comes from indicatorOffsetY.
        /// </summary>
        [SerializeField] private GameObject indicatorBossPrefab;
        [SerializeField] private float indicatorOffsetY;
        private GameObject _indicatorBossObj;
        
        /// <summary>
        /// Height the model starts at before SetBossFlyDown tweens it to y = 0 over
        /// bossFlyDownDuration seconds.
        /// </summary>
        [SerializeField] private float bossStartSpawnPositionY = 15f;
        [SerializeField] private float bossFlyDownDuration = 2f;
        
        [SerializeField] private BossFloating bossFloating;
        
        /// <summary>
        /// Seconds between a real death and destroying this GameObject; weapons are cleared 0.2
        /// seconds earlier.
        /// </summary>
        [SerializeField] private float delayTimeDestroyWhenBossDie;

        /// <summary>
        /// Turned on only when the fly-down finishes; while on, SetBossFloating bobs the model
        /// along bossFloating's curve, and while off the model is held at ground height.
        /// </summary>
        private bool _canFloating = false;

        public bool CanFloating
        {
            get => _canFloating;
            set => _canFloating = value;
        }

        /// <summary>
        /// Normalised position on the floating curve, looping from 0 up to just past 1.
        /// </summary>
        private float _floatingTimer = 0f;
        /// <summary>
        /// Makes the phase 2 snap to the ground in SetBossFloating start only once.
        /// </summary>
        private bool _setYPositionZero = false;
        
        [Header("Animation Rigging")] 
        [SerializeField] private string headLookup = "HeadLookUp";
        /// <summary>
        /// Once set by SetPhase2, the attack, death and dash triggers use their Phase2 variants,
        /// and the floating fallback may snap the model down.
        /// </summary>
        private bool _setPhase2 = false;
        private GameObject _headLookUpObj;
        private RigBuilder _rigBuilder;
        private RigLayer _rigHeadLookUp;
        private Sequence _animationRiggingSequence;
        
        private GameObject _finalBossObject;
        private Material _bossMaterial;
        
        private List<FinalBossSwordWeapon> _finalBossCurrentMeleeWeapons = new List<FinalBossSwordWeapon>();
        private List<FinalBossRangedWeapon> _finalBossCurrentRangedWeapons = new List<FinalBossRangedWeapon>();
        private List<WeaponGravityData> _weaponGravityData = new List<WeaponGravityData>();
    
        private bool _initialized = false;
        private bool _isDead = false;
        /// <summary>
        /// Stays -1 until SetUp picks an entry; GetBossData treats -1 as entry 0.
        /// </summary>
        private int _indexBossData = -1;

        // Current State
        private StateID _currentStateID;

        // Variable Use In Boss Death
        private bool _setDead = false;
        /// <summary>
        /// Speed and damage read in SetupBoss before they are zeroed for the fly-down, and written
        /// back when it completes.
        /// </summary>
        private float _speedOrigin;
        private float _damageOrigin;

        // Skill Support
        public FinalBoss_SwordWeapon_SkillConfig SwordWeaponSkillConfig => _swordWeaponSkillConfig;
        private FinalBoss_SwordWeapon_SkillConfig _swordWeaponSkillConfig;
        private FinalBossSkillState _bossSkillState;

        public FinalBossSkillState FinalBossSkillState
        {
            get => _bossSkillState;
            set => _bossSkillState = value;
        }
        
        // Variable dependencies
        private IHeroPositionProvider _heroPositionProvider;
        private ILevelLayoutProvider _levelLayoutProvider;
        private IChestSpawner _chestSpawner;
        private IGameStateProvider _gameStateProvider;
        private IUnlockStatusProvider _unlockStatusProvider;
        private ISoundPlayer _soundPlayer;
        private TaskMasterSystem _taskMasterSystem;

        /// <summary>
        /// Coroutines and tweens tracked so OnDestroy can stop them before the object goes away.
        /// </summary>
        private List<UnityEngine.Coroutine> _coroutines = new List<Coroutine>();
        private List<Tween> _tweens = new List<Tween>();
        
        /// <summary>
        /// Reads bossData_SO when useUniqueBossData is set, otherwise the picked entry from
        /// finalBossData.
        /// </summary>
        public override BossData_SO BossDataSO
        {
            get
            {
                if (useUniqueBossData)
                {
                    return bossData_SO;
                }
                else
                {
                    return GetBossData();
                }
            }
        }

        private FinalBossData GetBossData()
        {
            // Any index outside 0..Count-1, such as the initial -1, gives entry 0; an empty list
            // throws here.
            if (IndexBossData >= 0 && IndexBossData <= finalBossData.Count - 1)
            {
                return finalBossData[IndexBossData];
            }

            return finalBossData[0];
        }

        /// <summary>
        /// Returns the same value as SwordWeaponSkillConfig, which is null unless SetUp ran with a
        /// SetFirst attack set.
        /// </summary>
        public FinalBoss_SwordWeapon_SkillConfig GetSwordSkillConfig()
        {
            if (_swordWeaponSkillConfig != null)
            {
                return _swordWeaponSkillConfig;
            }

            return null;
        }
        
        // variable Ecs 
        private FinalBossMountingManager _mountingManager;
        public FinalBossMountingManager MountingManager => _mountingManager;
        
        private Transform _weaponContainerTransform;
        public Transform WeaponContainerTransform => _weaponContainerTransform;
        
        private FinalBossAnchoringManager _anchoringManager;
        public FinalBossAnchoringManager AnchoringManager => _anchoringManager;
        
        private Animator _animator;
        public Animator Animator => _animator;

        public int IndexBossData => _indexBossData;

        public List<TrailEffect> TrailEffects => _trailEffects;
        private List<TrailEffect> _trailEffects = new List<TrailEffect>();

        private bool _isEntityBossReady;

        /// <summary>
        /// True only when SetUp has marked the entity ready, the game state enables systems, the
        /// default world exists, an EntityManager is held and bossEntity still exists; the game
        /// state provider is resolved lazily on first use.
        /// </summary>
        public bool IsEcsReady
        {
            get
            {
                if (!_isEntityBossReady)
                {
                    return false;
                }

                if (_gameStateProvider == null)
                {
                    _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
                }
                
                if (_gameStateProvider.EnableSystem)
                {
                    if (World.DefaultGameObjectInjectionWorld != null && World.DefaultGameObjectInjectionWorld.IsCreated)
                    {
                        if (entityManager != default(EntityManager))
                        {
                            return entityManager.Exists(bossEntity);
                        }
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Needs the fly-down to have finished and the hero alive, on top of ECS readiness.
        /// </summary>
        public override bool IsReady => IsEcsReady && _initialized && !CharacterManager.Instance.IsHeroDead;
        /// <summary>
        /// Fraction of health left, read from the entity; for example 250 of 1000 gives 0.25, and 0
        /// when not ready.
        /// </summary>
        public override float HealthProgress
        {
            get
            {
                if (IsReady)
                {
                    var unitStatComponent = entityManager.GetComponentData<UnitStatComponent>(bossEntity);
                    return unitStatComponent.health / unitStatComponent.maxHealth;
                }

                return 0;
            }
        }

        public Transform BossTransform
        {
            get
            {
                if (_finalBossObject != null)
                {
                    return _finalBossObject.transform;
                }

                return null;
            }
        }
        /// <summary>
        /// Entity translation when the ECS side is usable, otherwise Vector3.one, which
        /// SetBossFloating would copy into the model's x and z.
        /// </summary>
        public override Vector3 BossPosition
        {
            get
            {
                if (IsReady || IsEcsReady)
                {
                    return entityManager.GetComponentData<Translation>(bossEntity).Value;
                }
                else
                {
                    return Vector3.one;
                }
            }
        }
        public override Quaternion BossRotation
        {
            get
            {
                if (IsReady || IsEcsReady)
                {
                    return entityManager.GetComponentData<Rotation>(bossEntity).Value;
                }
                else
                {
                    return Quaternion.identity;
                }
            }
        }

        public List<FinalBossSwordWeapon> FinalBossCurrentMeleeWeapons => _finalBossCurrentMeleeWeapons;
        public List<FinalBossRangedWeapon> FinalBossCurrentRangedWeapons => _finalBossCurrentRangedWeapons;

        public event Action onShutDown;
        public event Action onDestroy;

        /// <summary>
        /// Resolves the providers from the shared container and takes the existing TaskMasterSystem
        /// from the default world, so that world must already exist here.
        /// </summary>
        private void Awake()
        {
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _chestSpawner = CoreLifetimeScope.SharedContainer.Resolve<IChestSpawner>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            
            _taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<TaskMasterSystem>();
            
            // Awake runs before SetUp picks an index, so unless useUniqueBossData is set this
            // reads entry 0's behaviour tree; SetUp sets the picked entry's.
            var stateData = BossDataSO as FinalBossData;
            SetBehaviourTree(stateData.attackSetData.behaviourTree);
        }

        /// <summary>
        /// Does nothing when no BehaviourTreeOwner sits on this GameObject.
        /// </summary>
        private void SetBehaviourTree(BehaviourTree behaviourTree)
        {
            var behaviourTreeOwner = GetComponent<BehaviourTreeOwner>();
            if (behaviourTreeOwner)
            {
                behaviourTreeOwner.behaviour = behaviourTree;
            }
        }

        /// <summary>
        /// Marks the entity ready and hides the bar until the fly-down ends, then picks a data
        /// entry and its behaviour tree.
        /// </summary>
        public override void SetUp()
        {
            _isEntityBossReady = true;

            sliderProgressBar.enabled = false;
            sliderProgressBar.gameObject.SetActive(false);
            
            if (finalBossData.Count == 1)
            {
                _indexBossData = 0;
            }
            else if (finalBossData.Count > 1)
            {
                // UnityEngine.Random.Range with int bounds excludes the upper bound, so every entry
                // can be picked. With an empty list the index stays -1 and the next line throws.
                _indexBossData = UnityEngine.Random.Range(0, finalBossData.Count);
            }
            SetBehaviourTree((BossDataSO as FinalBossData).attackSetData.behaviourTree);
            
            // Only SetFirst attack sets load a sword skill config, chosen by the current
            // difficulty; other sets leave SwordWeaponSkillConfig null.
            if (finalBossData[_indexBossData].attackSetData.attackSet == AttackSet.SetFirst)
            {
                if (_gameStateProvider == null)
                {
                    _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
                }

                DifficultyID difficulty = _gameStateProvider.CurrentDifficultyModifier.difficultyID;
                _swordWeaponSkillConfig = GetBossData().GetSkillConfigByDifficult(difficulty);
                Debug.Log($"Final Boss Difficult : {difficulty}");
            }
        }
        
        #region TEST

        /// <summary>
        /// Needs bossEntity to already hold SeekTarget, UnitStatComponent and UnitMoveComponent
        /// when SetupBoss runs.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            SetupBoss();
        }

        /// <summary>
        /// While the model flies down the entity stands still, deals no damage and cannot be hit or
        /// targeted; the fly-down's completion restores all of this and starts normal updates.
        /// </summary>
        private void SetupBoss()
        {
            // Setup
            var seekTarget = entityManager.GetComponentData<SeekTarget>(bossEntity);
            _speedOrigin = seekTarget.speed;
            seekTarget.speed = 0f;
            entityManager.SetComponentData(bossEntity, seekTarget);
            
            var unitStat = entityManager.GetComponentData<UnitStatComponent>(bossEntity);
            _damageOrigin = unitStat.damage;
            unitStat.damage = 0f;
            entityManager.SetComponentData(bossEntity, unitStat);

            var unitMove = entityManager.GetComponentData<UnitMoveComponent>(bossEntity);
            unitMove.invulnerable = true;
            unitMove.untargetable = true;
            entityManager.SetComponentData(bossEntity, unitMove);
            
            Vector3 bossPosition = CalculateBossPosition();
            Vector3 heroPosition = _heroPositionProvider.GetTargetPosition().ToPinnedY();
            
            // The boss faces the hero on the horizontal plane, since both points go through
            // ToPinnedY first.
            Quaternion rotation = Quaternion.LookRotation(Vector3.Normalize(heroPosition - bossPosition.ToPinnedY()));
            entityManager.SetComponentData(bossEntity, new Translation { Value = bossPosition });
            entityManager.SetComponentData(bossEntity, new Rotation { Value = rotation });
            // LocalToWorld is written along with Translation and Rotation so the entity's matrix
            // matches before any transform system runs.
            entityManager.SetComponentData(bossEntity, new LocalToWorld(){Value = float4x4.TRS(bossPosition, rotation, new float3(1f))});

            // Object
            bossPosition.y = bossStartSpawnPositionY;            
            _finalBossObject = Instantiate(finalBossPrefab, transform);
            _finalBossObject.transform.position = bossPosition;
            _finalBossObject.transform.rotation = rotation;
            
            _indicatorBossObj = Instantiate(indicatorBossPrefab, transform);
            _indicatorBossObj.transform.position = new Vector3(bossPosition.x, indicatorOffsetY, bossPosition.z);

            SkinnedMeshRenderer rendererMesh = _finalBossObject.GetComponentInChildren<SkinnedMeshRenderer>();
            // A per-boss copy of the material, so writing _Flash changes only this boss and not
            // every renderer sharing the asset.
            _bossMaterial = Instantiate(rendererMesh.sharedMaterial);
            rendererMesh.material = _bossMaterial;

            _animator = _finalBossObject.GetComponent<Animator>();

            // Setup Animation Rigging
            SetupAnimationRigging();

            // Setup Trails
            SetupDashAction();

            // Setup Weapon Mounting
            CreateWeaponContainerTransform();
            LoadWeapon();

            // Flying Action
            Tween flySequence = SetBossFlyDown();
            // The lambda writes back the local copies taken above, so every field of those three
            // components returns to its value at setup time, not just speed, damage and the two
            // flags.
            flySequence.OnComplete(() =>
            {
                seekTarget.speed = _speedOrigin;
                entityManager.SetComponentData(bossEntity, seekTarget);
                
                unitStat.damage = _damageOrigin;
                entityManager.SetComponentData(bossEntity, unitStat);
                
                unitMove.invulnerable = false;
                unitMove.untargetable = false;
                entityManager.SetComponentData(bossEntity, unitMove);
                
                sliderProgressBar.enabled = true;
                sliderProgressBar.gameObject.SetActive(true);
                UpdateHealthBar();
                
                // Setting _initialized here is what lets IsReady turn true, so UpdateCallBack
                // leaves the model alone while the fly-down tween moves it.
                _initialized = true;
                
                _canFloating = true;
            });
            
            flySequence.Play();
        }

        /// <summary>
        /// Collects the model's dash trails and switches all of them off until ActiveTrails is
        /// called.
        /// </summary>
        private void SetupDashAction()
        {
            DashProvider dashProvider = _finalBossObject.GetComponent<DashProvider>();
            if (dashProvider)
            {
                _trailEffects.AddRange(dashProvider.TrailsEffects);
            }
            
            _trailEffects.ForEach(x =>
            {
                x.active = false;
            });
        }

        /// <summary>
        /// Starts from the layout's midpoint, x + z / 2 and y + w / 2 from the four components; for
        /// example (-10, -20, 20, 40) gives (0, 0, 0).
        /// </summary>
        private Vector3 CalculateBossPosition()
        {
            // Boss Position
            var levelLayoutRect = _levelLayoutProvider.GetLevelLayoutRect();
            var levelLayoutRectValue = (Vector4)levelLayoutRect;
            Vector3 newPosition = new Vector3((levelLayoutRectValue.x * 2 + levelLayoutRectValue.z) / 2, 0f,
                (levelLayoutRectValue.y * 2 + levelLayoutRectValue.w) / 2);

            var radius = 2f;
            var maxIteration = 100;
            var currentIteration = 0;

            // Each miss pushes the point 2 units straight away from the nearest obstacle; from (0,
            // 0, 0) with an obstacle at (1, 0, 0) it moves to (-2, 0, 0). The condition allows up
            // to 101 pushes, and the last point is returned whether or not it fits.
            do
            {
                if (_chestSpawner.CanSpawn(newPosition, radius, out var nearestObstaclePosition))
                {
                    break;
                }

                var directionVector = Vector3.Normalize(newPosition - nearestObstaclePosition);
                newPosition += directionVector * radius;
                currentIteration++;
            } while (currentIteration <= maxIteration);

            return newPosition;
        }

        private Tween SetBossFlyDown()
        {
            return _finalBossObject.transform.DOMoveY(0f, bossFlyDownDuration);
        }
        
        #endregion

        #region Boss Animation Rigging

        /// <summary>
        /// The head look target is looked up anywhere under the model by name, and the first rig
        /// layer is taken as the head look layer.
        /// </summary>
        private void SetupAnimationRigging()
        {
            _headLookUpObj = _finalBossObject.transform.FindDeepChild(headLookup).gameObject;
            _rigBuilder = _finalBossObject.GetComponent<RigBuilder>();
            if (_rigBuilder)
            {
                _rigHeadLookUp = _rigBuilder.layers[0];
            }
        }

        /// <summary>
        /// Kills any running weight tween first, so calls do not fight, then tweens the rig weight
        /// from its current value to the target.
        /// </summary>
        public void SetWeightHeadLookUp(float weight, float duration)
        {
            if (_rigHeadLookUp == null)
            {
                return;
            }

            if (_animationRiggingSequence != null)
            {
                _animationRiggingSequence.Kill();
                _animationRiggingSequence = null;
            }

            float currentValue = _rigHeadLookUp.rig.weight;
            _animationRiggingSequence = DOTween.Sequence();
            _animationRiggingSequence.Append(DOTween.To(() => currentValue,
                value => _rigHeadLookUp.rig.weight = value, weight, duration));
        }

        #endregion

        #region Bosss Weapon

        /// <summary>
        /// Transform.Find only matches a direct child by that name; when none exists a container is
        /// created. Either way it is reset to the model's origin at unit scale.
        /// </summary>
        void CreateWeaponContainerTransform()
        {
            var weaponContainer = _finalBossObject.transform.Find("WeaponContainer");
            if (weaponContainer)
            {
                _weaponContainerTransform = weaponContainer;
            }
            else
            {
                _weaponContainerTransform = new GameObject("WeaponContainer").transform;
                _weaponContainerTransform.SetParent(_finalBossObject.transform);
            }
            _weaponContainerTransform.localScale = Vector3.one;
            _weaponContainerTransform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Clears existing weapons, sizes the mounting manager for the total weapon count, then
        /// instantiates and wires each weapon in turn.
        /// </summary>
        public void LoadWeapon()
        {
            ClearWeapon();
            
            if (_mountingManager == null)
            {
                _mountingManager = _finalBossObject.GetComponent<FinalBossMountingManager>();
            }

            var data = BossDataSO as FinalBossData;

            if (_mountingManager)
            {
                // Capacity is the sum of numberWeapon over all entries; for example entries with 2
                // and 3 give 5.
                int capacity = 0;
                foreach (var weapon in data.attackSetData.weaponData)
                {
                    capacity += weapon.numberWeapon;
                }
                _mountingManager.ConfigureCapacity(capacity, true);
            }

            foreach (var weapon in data.attackSetData.weaponData)
            {
                for (int i = 0; i < weapon.numberWeapon; i++)
                {
                    // WaitForCompletion blocks until the Addressables instantiation finishes, so
                    // each weapon is fully loaded before it is wired.
                    var obj = weapon.weaponData.playerPrefabRef.InstantiateAsync(_weaponContainerTransform);
                    obj.WaitForCompletion();
                    var gameObject = obj.Result;
                    
                    gameObject.transform.localPosition = Vector3.zero;
                    gameObject.transform.localRotation = Quaternion.identity;

                    ItemPlayerBase itemPlayerBase = gameObject.GetComponent<ItemPlayerBase>();
                    if (_anchoringManager == null)
                    {
                        _anchoringManager = _finalBossObject.GetComponent<FinalBossAnchoringManager>();
                    }

                    // Every weapon's damage comes from the entity's damageProjectile, read again
                    // for each weapon.
                    var damage = entityManager.GetComponentData<UnitStatComponent>(bossEntity).damageProjectile;
                    
                    var code = itemPlayerBase as FinalBossSwordWeapon;
                    if (code != null)
                    {
                        code.MountingManager = _mountingManager;
                        code.AnchoringManager = _anchoringManager;
                        code.BossController = this;
                        code.Damage = damage;
                        _finalBossCurrentMeleeWeapons.Add(code);

                        var swordWaveProjectileTrigger = gameObject.GetComponent<FinalBossSwordWaveProjectileTriggerWeaponBehavior>();
                        if (swordWaveProjectileTrigger)
                        {
                            swordWaveProjectileTrigger.Damage = damage;
                            swordWaveProjectileTrigger.BossData = data;
                            // Sword waves are cleared both when the boss shuts down and when this
                            // object is destroyed.
                            onDestroy += swordWaveProjectileTrigger.DestroyAllSwordWave;
                            onShutDown += swordWaveProjectileTrigger.DestroyAllSwordWave;
                        }
                    }

                    var weaponRanged = itemPlayerBase as FinalBossRangedWeapon;
                    if (weaponRanged != null)
                    {
                        weaponRanged.AnchoringManager = _anchoringManager;
                        weaponRanged.MountingManager = _mountingManager;
                        weaponRanged.Damage = damage;
                        _finalBossCurrentRangedWeapons.Add(weaponRanged);
                    }

                    // Items that are neither sword nor ranged still receive data and are added to
                    // the mounting manager; the rarity is always the default value.
                    if (itemPlayerBase)
                    {
                        InventoryItemData item = (InventoryItemData)weapon.weaponData;
                        ItemRarity rarity = default;

                        InstancedItem gameItem = new InstancedItem(item, rarity);
                        itemPlayerBase.SetData(gameItem);
                        itemPlayerBase.SetAnchorProvider(_anchoringManager);
                        _mountingManager.AddItem(gameItem);
                    }
                }
            }
        }

        /// <summary>
        /// Clears weapons after a delay; ShutDown uses it so weapons vanish shortly before the
        /// object itself is destroyed.
        /// </summary>
        public IEnumerator ClearWeaponDelay(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            ClearWeapon();
        }
        
        /// <summary>
        /// Weapons that already report IsShutdown are skipped, but both lists are emptied either
        /// way.
        /// </summary>
        public void ClearWeapon()
        {
            foreach (var code in _finalBossCurrentMeleeWeapons)
            {
                if (!code.IsShutdown)
                {
                    code.Shutdown();
                    code.DestroySelf();
                }
            }

            foreach (var ranged in _finalBossCurrentRangedWeapons)
            {
                if (!ranged.IsShutdown)
                {
                    ranged.Shutdown();
                    ranged.DestroySelf();
                }
            }

            _finalBossCurrentMeleeWeapons.Clear();
            _finalBossCurrentRangedWeapons.Clear();
        }
        
        #endregion

        #region Update

        /// <summary>
        /// Work is not done here; each frame hands UpdateCallBack to the TaskMasterSystem as a
        /// callback.
        /// </summary>
        protected override void Update()
        {
            _taskMasterSystem.AddUpdateCallback(() =>
            {
                UpdateCallBack();
            });
        }

        void UpdateCallBack()
        {
            // Not ready covers the fly-down, a dead hero and a lost entity; each case is handled
            // below and the method returns without the normal update.
            if (!IsReady)
            {
                // With the hero dead the bar is still placed over the boss but hidden.
                if (CharacterManager.Instance.IsHeroDead && IsEcsReady)
                {
                    if (_isDead == false)
                    {
                        UpdateHealthBarPosition();
                        
                        if (sliderProgressBar != null && sliderProgressBar.gameObject.activeSelf)
                        {
                            sliderProgressBar.gameObject.SetActive(false);
                        }
                    }
                }
                else if (!IsEcsReady && _isDead == false)
                {
                    _isDead = true;
                    ShutDown();
                }

                if (_initialized && IsEcsReady && _isDead == false)
                {
                    // During the Launch skill the SetSfxBossLaunch tween syncs the model itself,
                    // so the per-frame sync is skipped.
                    if (_bossSkillState != FinalBossSkillState.Launch)
                    {
                        UpdateBossPosition();
                        UpdateBossRotation();
                        UpdateBossFlash();
                        UpdateHealthBar();                        
                    }

                    // Starts the launch sequence once when the hero dies, and only if a launch
                    // clip is set.
                    if (CharacterManager.Instance.IsHeroDead && _setLaunch == false)
                    {
                        if (GetBossData().audioBundle.bossLaunch != null)
                        {
                            var coroutine = StartCoroutine(SetSfxBossLaunch());
                            _coroutines.Add(coroutine);
                            _setLaunch = true;
                        }
                    }
                }
                
                return;
            }

            // _isDead is set by CheckBossDie or HandleOnVictory; a death found this frame still
            // syncs once and shuts down on the next callback.
            if (!_isDead)
            {
                CheckBossDie();
                UpdateBossPosition();
                UpdateBossRotation();
                UpdateBossFlash();
                UpdateHealthBar();
            }
            else
            {
                ShutDown();
            }
        }

        #endregion
        
        #region ShutDown
        
        /// <summary>
        /// Runs once because of _setDead. Only a boss whose entity already had its die flag set
        /// plays the death path; a forced shutdown with the entity alive or gone clears weapons and
        /// destroys the object at once.
        /// </summary>
        protected override void ShutDown()
        {
            if (_setDead)
            {
                return;
            }

            _setDead = true;
            var notUseDieAnim = true;
            
            if (_initialized && entityManager.Exists(bossEntity) && _isEntityBossReady)
            {
                _isEntityBossReady = false;
                var unitMove = entityManager.GetComponentData<UnitMoveComponent>(bossEntity);
                // keepAlive and die are set before the entity is destroyed, and the model's flash
                // is reset so it does not freeze mid-flash.
                if (!unitMove.keepAlive)
                {
                    unitMove.keepAlive = true;
                }

                if (!unitMove.die)
                {
                    unitMove.die = true;
                }
                else
                {
                    SetSfxBossDie();
                    notUseDieAnim = false;
                }
                
                _bossMaterial.SetFloat("_Flash", 0f);
                entityManager.SetComponentData(bossEntity, unitMove);
                
                entityManager.DestroyEntity(bossEntity);
            }

            if (!notUseDieAnim)
            {
                SetWeaponFall();
                
                // With a delay of 3 seconds, weapons clear at 2.8 seconds and the GameObject is
                // destroyed at 3 seconds.
                var coroutine = StartCoroutine(ClearWeaponDelay(delayTimeDestroyWhenBossDie - 0.2f));
                _coroutines.Add(coroutine);
                
                SetDead();
                Destroy(gameObject, delayTimeDestroyWhenBossDie);
                Debug.Log("Final Boss !Force Shut Down");
            }
            else
            {
                ClearWeapon();
                Destroy(gameObject);
                Debug.Log("Final Boss Force Shut Down");
            }
            
            if (autoSpawnManager)
            {
                autoSpawnManager.eventVictory -= HandleOnVictory;
            }
            GameStateMachine.Instance.onStateEnter -= OnStateEnter;
            // Listeners such as sword wave cleanup run after the event unsubscriptions, and the
            // health bar's parent is destroyed last.
            onShutDown?.Invoke();
            
            Destroy(sliderProgressBar.transform.parent.gameObject);
        }

        /// <summary>
        /// Stops tracked coroutines and kills tracked tweens so none of them touch the destroyed
        /// boss, then raises onDestroy.
        /// </summary>
        private void OnDestroy()
        {
            if (_coroutines.Count > 0)
            {
                for (int i = _coroutines.Count - 1; i >= 0; i--)
                {
                    if (_coroutines[i] != null)
                    {
                        StopCoroutine(_coroutines[i]);
                    }
                }
                
                _coroutines.Clear();
            }

            if (_tweens.Count > 0)
            {
                for (int i = _tweens.Count - 1; i >= 0; i--)
                {
                    if (_tweens[i] != null)
                    {
                        _tweens[i].Kill();
                    }
                }
                
                _tweens.Clear();
            }
            
            onDestroy?.Invoke();
        }

        #endregion

        #region Boss Determine State
        
        protected override void HandleOnVictory()
        {
            _isDead = true;
        }

        /// <summary>
        /// Only Mainloop and Intro change the bar's visibility; other states leave it as it is.
        /// </summary>
        protected override void OnStateEnter(StateID stateID)
        {
            _currentStateID = stateID;
            switch (_currentStateID)
            {
                case StateID.Mainloop:
                    sliderProgressBar.gameObject.SetActive(true);
                    break;
                case StateID.Intro:
                    sliderProgressBar.gameObject.SetActive(false);
                    break;
            }
        }

        #endregion

        #region ECS
        
        /// <summary>
        /// The bar's value and position are updated only in Mainloop.
        /// </summary>
        protected override void UpdateHealthBar()
        {
            if (_currentStateID != StateID.Mainloop)
            {
                return;
            }
            
            sliderProgressBar.SetValueWithoutNotify(HealthProgress);
            UpdateHealthBarPosition();
        }

        /// <summary>
        /// Converts the model's position plus the offset into screen space for the bar; nothing
        /// moves without a camera.
        /// </summary>
        void UpdateHealthBarPosition()
        {
            var worldPosition = _finalBossObject.transform.position + offsetHealthBarPosition;
            if (camera != null)
            {
                sliderProgressBar.transform.position = camera.WorldToScreenPoint(worldPosition);
            }
        }

        /// <summary>
        /// Floating runs first so the model follows the entity; the head look target then tracks
        /// the hero.
        /// </summary>
        void UpdateBossPosition()
        {
            SetBossFloating();
            if (!IsEcsReady)
            {
                return;
            }
            _headLookUpObj.transform.position = _heroPositionProvider.GetTargetPosition();
        }
        
        /// <summary>
        /// Builds the model's height and copies the entity's x and z. For example, with scaleTime
        /// 0.5 and a 0.02 second frame the timer gains 0.01 per frame, so one curve cycle takes
        /// about 100 frames.
        /// </summary>
        private void SetBossFloating()
        {
            float newPositionY = 0f;
            
            if (_canFloating)
            {
                _floatingTimer += bossFloating.scaleTime * Time.deltaTime;
                newPositionY = bossFloating.floatingAnimationCurve.Evaluate(_floatingTimer) * bossFloating.scaleValue;

                if (_floatingTimer > 1f)
                {
                    _floatingTimer = 0f;
                }
            }
            else
            {
                // In phase 2, when floating is off and the model is above ground, a 0.2 second
                // drop to y = 0 starts once. On that frame the height is kept, and on later frames
                // newPositionY stays 0, so the model is held at ground height.
                if (_finalBossObject.transform.position.y != 0f && !_setYPositionZero && _setPhase2)
                {
                    _setYPositionZero = true;
                    _finalBossObject.transform.DOMoveY(0f, 0.2f);
                    newPositionY = _finalBossObject.transform.position.y;
                    
                }
            }
            _finalBossObject.transform.position = new Vector3(BossPosition.x, newPositionY, BossPosition.z);
        }

        void UpdateBossRotation()
        {
            _finalBossObject.transform.rotation = BossRotation;
        }

        /// <summary>
        /// Copies the entity's Flash value into the material's _Flash property each frame.
        /// </summary>
        void UpdateBossFlash()
        {
            if (!IsEcsReady)
            {
                return;
            }
            
            var flash = entityManager.GetComponentData<Flash>(bossEntity).Value;
            _bossMaterial.SetFloat("_Flash", flash);
        }

        /// <summary>
        /// Treats a set die flag or a missing entity as death. It reports the drop with difficulty
        /// ID + 1, so ID 0 reports 1, spawns rewards only while the entity still exists, and raises
        /// FinalBossDie.
        /// </summary>
        void CheckBossDie()
        {
            if (!IsEcsReady)
            {
                return;
            }
            
            bool hasDied = entityManager.GetComponentData<UnitMoveComponent>(bossEntity).die;

            if (hasDied || !entityManager.Exists(BossEntity))
            {
                _isDead = true;
                
                _unlockStatusProvider.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.FinalBossDrop,
                    value = (int)_gameStateProvider.CurrentDifficultyModifier.difficultyID + 1
                });
                
                if (entityManager.Exists(bossEntity))
                {
                    SpawnRewards(BossPosition);
                }
                
                MMGameEvent.Trigger("FinalBossDie");
            }
        }
        
        #endregion

        #region SPAWN REWARD
        
        /// <summary>
        /// The upper bound is made inclusive with + 1, so (3, 5) drops 3, 4 or 5 pieces, each
        /// within 0.4 of pos; any exception is caught and only logged.
        /// </summary>
        private void SpawnRewards(Vector3 pos)
        {
            try
            {
                Vector2Int numberCurrency = _gameStateProvider.GameConfig.numberMetaCurrencyFinalBossDrop;
                int numberCurrencyDrop = UnityEngine.Random.Range(numberCurrency.x, numberCurrency.y + 1);

                var system = World.DefaultGameObjectInjectionWorld.GetExistingSystem<UCCleanSystem>();

                for (int i = 0; i < numberCurrencyDrop; i++)
                {
                    Vector3 rPos = RGUtility.RandomPositionNearby(pos, 0.4f);
                    system.SpawnCurrencyDropDirect(rPos, i + 2);
                }
            }
            catch (Exception)
            {
                Debug.LogError("SpawnReward Error");
            }
        }

        #endregion
        
        #region Boss Structure Falling
        
        /// <summary>
        /// Stores the weapon's collider, rigidbody and sword component for SetWeaponFall; non-sword
        /// items store a null sword.
        /// </summary>
        public void AddWeaponFallData(GameObject weapon, ItemPlayerBase itemData)
        {
            var collider = weapon.GetComponent<Collider>();
            var rigidbody = weapon.GetComponent<Rigidbody>();
            FinalBossSwordWeapon swordWeapon = null;
            
            if (itemData is FinalBossSwordWeapon)
            {
                swordWeapon = itemData as FinalBossSwordWeapon;
            }
            
            _weaponGravityData.Add(new WeaponGravityData()
            {
                collider = collider,
                rigidbody = rigidbody,
                finalBossSwordWeapon = swordWeapon,
            });
        }

        /// <summary>
        /// Turns each stored weapon into a solid body under gravity so it drops with the dying
        /// boss.
        /// </summary>
        public void SetWeaponFall()
        {
            if (_weaponGravityData.Count > 0)
            {
                foreach (var data in _weaponGravityData)
                {
                    data.finalBossSwordWeapon.SetWeaponFallDown();
                    data.collider.isTrigger = false;
                    data.rigidbody.useGravity = true;
                }
            }
        }
        
        /// <summary>
        /// Makes every stored weapon a trigger without gravity again, then resets fall state only
        /// on the weapon kinds requested.
        /// </summary>
        public void ResetWeaponFall(bool isMeleeWeapon, bool isRangedWeapon)
        {
            if (_weaponGravityData.Count > 0)
            {
                foreach (var data in _weaponGravityData)
                {
                    data.collider.isTrigger = true;
                    data.rigidbody.useGravity = false;
                }

                if (isMeleeWeapon && _finalBossCurrentMeleeWeapons.Count > 0)
                {
                    foreach (var weapon in _finalBossCurrentMeleeWeapons)
                    {
                        weapon.ResetWeaponFallDown();
                    }
                }

                if (isRangedWeapon && _finalBossCurrentRangedWeapons.Count > 0)
                {
                    foreach (var weapon in _finalBossCurrentRangedWeapons)
                    {
                        weapon.ResetWeaponFallDown();
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the Launch skill state and gives up if ECS stops being usable. Then it closes
        /// in on the hero and plays the launch animation and sound.
        /// </summary>
        private IEnumerator SetSfxBossLaunch()
        {
            while (_bossSkillState != FinalBossSkillState.Launch)
            {
                if (!IsEcsReady)
                {
                    yield break;
                }
                
                yield return null;
            }

            Vector3 currentBossPos = BossPosition;
            Vector3 directToHero = Vector3.Normalize(_heroPositionProvider.GetTargetPosition() -
                                                     BossPosition);
            var distanceFromHero = Vector3.Distance(BossPosition, _heroPositionProvider.GetTargetPosition());

            var canLaunch = false;
            
            // Farther than 2 units, the boss tweens over 1 second to a point 2 units short of the
            // hero; at distance 10 it travels 8 units. OutBack overshoots a little before
            // settling.
            if (distanceFromHero > 2)
            {
                var tweenCore = DOTween.To(() => 0f, value =>
                {
                    Vector3 newPos = Vector3.Lerp(currentBossPos, currentBossPos + directToHero * (distanceFromHero - 2f), value);

                    entityManager.SetComponentData(BossEntity, new Translation
                    {
                        Value = newPos
                    });

                    entityManager.SetComponentData(BossEntity, new Rotation
                    {
                        Value = Quaternion.LookRotation(directToHero)
                    });

                    // UpdateCallBack skips the sync during Launch, so each tween step syncs the
                    // model, flash and bar here.
                    UpdateBossPosition();
                    UpdateBossRotation();
                    UpdateBossFlash();
                    UpdateHealthBar();

                }, 1f, 1f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    canLaunch = true;
                });

                _tweens.Add(tweenCore);
            }
            else
            {
                canLaunch = true;
            }

            // Holds the coroutine until the approach tween completes, or continues at once when
            // already close.
            while (!canLaunch)
            {
                yield return null;
            }
            
            SetAnimLaunch();
            
            var data = GetBossData();
            if (data.audioBundle.bossLaunch != null)
            {
                _soundPlayer.PlayThrottledSFXSound(data.audioBundle.bossLaunch);
            }
        }

        public void SetSfxBossDie()
        {
            var data = GetBossData();
            if (data.audioBundle.bossDie != null)
            {
                _soundPlayer.PlayThrottledSFXSound(data.audioBundle.bossDie);
            }
        }

        #endregion
        
        #region Set Entity Position

        public void SetBossEntityPosition(Vector3 position)
        {
            if (!IsEcsReady)
            {
                return;
            }
            
            entityManager.SetComponentData(BossEntity, new Translation
            {
                Value = position
            });
        }

        public void SetBossEntityRotation(Quaternion quaternion)
        {
            if (!IsEcsReady)
            {
                return;
            }
            entityManager.SetComponentData(BossEntity, new Rotation
            {
                Value = quaternion
            });
        }

        /// <summary>
        /// The same flag drives both charging and chargeSystem, and the pattern is always set to
        /// Breakthrough, even when stopping.
        /// </summary>
        public void SetCharge(bool stopMove)
        {
            if (!IsEcsReady)
            {
                return;
            }
            var unitMove = entityManager.GetComponentData<UnitMoveComponent>(BossEntity);
            unitMove.charging = stopMove;
            unitMove.chargeSystem = stopMove;

            var chargeData = entityManager.GetComponentData<ChargeComponent>(BossEntity);
            chargeData.chargePattern = UnitChargePattern.Breakthrough;
            
            entityManager.SetComponentData(BossEntity, unitMove);
            entityManager.SetComponentData(BossEntity, chargeData);
        }

        /// <summary>
        /// Null trails are skipped when switching all dash trails on or off.
        /// </summary>
        public void ActiveTrails()
        {
            foreach (var trail in TrailEffects)
            {
                if (trail == null)
                {
                    continue;
                }

                trail.active = true;
            }
        }
        
        public void StopTrails()
        {
            foreach (var trail in TrailEffects)
            {
                if (trail == null)
                {
                    continue;
                }
                
                trail.active = false;
            }
        }

        /// <summary>
        /// Uses a throwaway tween as a timer; on every update for the duration, knockback is zeroed
        /// while the boss is ready.
        /// </summary>
        public void RemoveKnockBackForce(float duration)
        {
            DOTween.To(() => 0f, value => value = 0, 1f, duration).OnUpdate(() =>
            {
                if (IsReady)
                {
                    var unitMove = entityManager.GetComponentData<UnitMoveComponent>(BossEntity);
                    unitMove.knockbackForce = 0;
                    
                    entityManager.SetComponentData(BossEntity, unitMove);
                }
            });
        }
        
        #endregion
        
        #region TRIGGER EVENT - Activate Interract Data to Boss
        
        /// <summary>
        /// Both setters skip the base behaviour when the entity is not usable.
        /// </summary>
        public override void SetBossHealth(float currentHealth, float maxHealth)
        {
            if (!IsEcsReady)
            {
                return;
            }
            
            base.SetBossHealth(currentHealth, maxHealth);
        }

        public override void SetBossSpeed(float speed)
        {
            if (!IsEcsReady)
            {
                return;
            }
            
            base.SetBossSpeed(speed);
        }

        /// <summary>
        /// Sets the phase 2 flag only when an animator exists, so without one the boss stays in
        /// phase 1 behaviour.
        /// </summary>
        public void SetPhase2()
        {
            if (_animator)
            {
                _setPhase2 = true;
                _animator.SetTrigger("Phase2");
                return;
            }
            Debug.LogError("Animator Null");
        }

        /// <summary>
        /// The trigger name is built from the number, so 2 gives "Attack2" or "Attack2Phase2" in
        /// phase 2.
        /// </summary>
        public void SetAttack(int number)
        {
            if (_animator)
            {
                if (!_setPhase2)
                {
                    _animator.SetTrigger($"Attack{number}");
                }
                else
                {
                    _animator.SetTrigger($"Attack{number}Phase2");
                }

                return;
            }
            Debug.LogError("Animator Null");
        }

        public void SetDead()
        {
            if (_animator)
            {
                if (!_setPhase2)
                {
                    _animator.SetTrigger("Dead");
                }
                else
                {
                    _animator.SetTrigger("DeadPhase2");
                }

                return;
            }
            Debug.LogError("Animator Null");
        }

        private bool _startDash = false;
        
        /// <summary>
        /// Ignored while a dash is running. DashBlend is 0, 1, 2 or 3 for front, back, left or
        /// right, and StopDash fires after duration seconds.
        /// </summary>
        public void SetDash(DashSide side, float duration)
        {
            if (_animator)
            {
                if (_startDash)
                {
                    return;
                }

                float dashValue = 0f;
                
                switch (side)
                {
                    case DashSide.Front:
                        dashValue = 0f;
                        break;
                    case DashSide.Back:
                        dashValue = 1f;
                        break;
                    case DashSide.Left:
                        dashValue = 2f;     
                        break;
                    case DashSide.Right:
                        dashValue = 3f;
                        break;
                }
                
                _animator.SetFloat("DashBlend", dashValue);

                if (!_setPhase2)
                {
                    _animator.SetTrigger("StartDash");
                }
                else
                {
                    _animator.SetTrigger("StartDashPhase2");
                }

                _startDash = true;
                var coroutine = StartCoroutine(StopDash(duration));
                _coroutines.Add(coroutine);
                return;
            }
            
            Debug.LogError("Animator Null");
        }

        IEnumerator StopDash(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            StopDash();
        }

        /// <summary>
        /// A no-op unless a dash is running, so the timed call and a manual call cannot both fire
        /// StopDash.
        /// </summary>
        public void StopDash()
        {
            if (_animator)
            {
                if (!_startDash)
                {
                    return;
                }

                _startDash = false;
                _animator.SetTrigger("StopDash");
                return;
            }
            
            Debug.LogError("Animator Null");
        }

        /// <summary>
        /// Set when the launch coroutine starts, so UpdateCallBack starts it only once.
        /// </summary>
        private bool _setLaunch = false;
        /// <summary>
        /// Needs both an animator and a launch clip; when either is missing it falls through to the
        /// error log.
        /// </summary>
        private void SetAnimLaunch()
        {
            if (_animator && GetBossData().audioBundle.bossLaunch != null)
            {
                _animator.SetTrigger("Launch");
                var coroutine = StartCoroutine(StopLaunch());
                _coroutines.Add(coroutine);
                return;
            }
            Debug.LogError("Animator Null");
        }

        /// <summary>
        /// Waits the configured time and then stops the launch animation, provided the launch
        /// sequence was started.
        /// </summary>
        IEnumerator StopLaunch()
        {
            yield return new WaitForSeconds(GetBossData().audioBundle.timeStopAnimLaunch);
            if (_animator && _setLaunch)
            {
                _animator.SetTrigger("StopLaunch");
            }
        }
        
        #endregion
    }
}
