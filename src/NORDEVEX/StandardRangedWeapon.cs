using System.Collections.Generic;
using DG.Tweening;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// A ranged weapon: an instance of protoPrefab that appears for each attack, fires its
    /// projectiles from its spawn position toward the target, and disappears again. Held on a
    /// persistent anchor of its anchor provider while it attacks when attachToPlayer is set, and
    /// aimed by that provider at its live target.
    /// </summary>
    public class StandardRangedWeapon : ItemPlayerBase, IAnchoredItem
    {
        protected static readonly int WeaponEmissionIntensityID = Shader.PropertyToID("_EmissionIntensity");

        /// <summary>
        /// How the weapon instance looks and moves for a shot.
        /// </summary>
        [System.Serializable]
        public class WeaponShotType
        {
            public float weaponScale = 1f;
            /// <summary>Random rotation of the aim per axis, in degrees (plus or minus).</summary>
            public Vector3 jitterWeaponRotateRandomAxis;
            public Vector3 weaponOffsetEuler;
            public float weaponAppearSpeed = 0.15f;
            public Ease weaponAppearEase = Ease.OutQuad;
            /// <summary>How long the weapon stays out once it has fired.</summary>
            public float weaponAppearDuration = 0.3f;
            public float weaponDisappearSpeed = 0.15f;
            public Ease weaponDisappearEase = Ease.Linear;

            /// <summary>Fixed rotation added after the aim and the jitter.</summary>
            public Quaternion weaponOffsetRotate => Quaternion.Euler(weaponOffsetEuler);
        }

        [Header("Weapon")]
        [SerializeField] protected GameObject protoPrefab;
        [SerializeField] protected RangedAttackPattern attackPattern;
        [SerializeField] protected RangedWeaponBehavior rangedBehavior;
        [SerializeField] protected WeaponShotType weaponShotType = new WeaponShotType();
        [SerializeField] protected bool enableWeaponEmission;
        [SerializeField] private float weaponEmissionIntensity = 1f;
        [SerializeField] protected float attackYPosition = 1f;

        /// <summary>Hold the weapon on a persistent anchor of the anchor provider while it attacks.</summary>
        [Header("Placement")]
        [SerializeField] protected bool attachToPlayer = true;
        [SerializeField] private bool requirePersistentAnchor = true;
        /// <summary>The weapon is drawn and put away by its wielder rather than by each attack.</summary>
        [SerializeField] private bool unHolsterRequired;
        /// <summary>Where the weapon is held, in the wielder's space, when it has no anchor.</summary>
        [SerializeField] private Vector3 followOffset = new Vector3(0f, 1.5f, 0f);
        [SerializeField] private float followSpeed = 16f;
        [SerializeField] protected float kickBackAmount;
        [SerializeField] private float rotationModifier = 1f;
        [SerializeField] private bool freeUpdateAnchorOnAction = true;
        /// <summary>Speed the anchor follows its spot with; 0 leaves it to the provider.</summary>
        [SerializeField] private float customSimulationSpeed;

        [Header("Projectile")]
        [SerializeField] private GameObject projectilePrefab;
        /// <summary>The entity that flies with each projectile and deals the weapon's hit.</summary>
        [SerializeField] private GameObject castingEntityPrefab;
        [SerializeField] private float projectileSpeed = 20f;
        [SerializeField] private float projectileLifetime = 2f;
        /// <summary>Angle between the shots of one volley, in degrees.</summary>
        [SerializeField] private float spreadAngle = 10f;
        [SerializeField] private int burstCount = 3;
        [SerializeField] private float burstInterval = 0.1f;
        /// <summary>Where projectiles leave, in the weapon instance's space.</summary>
        [SerializeField] private Vector3 spawnOffset;
        [SerializeField] private MuzzleID muzzleID;
        /// <summary>Height a thrown weapon arcs to.</summary>
        [SerializeField] private float throwHeight = 1.5f;

        protected Transform weaponTransform;
        protected Sequence sequence;
        protected Vector3 _targetAttackPosition;
        protected Vector3 _kickbackDirection;
        protected float _kickbackTimer;
        protected AnchorHandle? _anchorHandle;

        private LiveAimTarget? _aimLiveTarget;
        private bool _burstMode;
        private int _shotCount;
        private int _volleyShots = 1;
        private IImpactSpawner _impactSpawner;
        private Entity _castingPrefabEntity = Entity.Null;
        private readonly List<GameObject> _projectiles = new List<GameObject>();
        private readonly List<Tween> _projectileTweens = new List<Tween>();

        /// <summary>The controller on the weapon instance, if it has one.</summary>
        protected RangedWeaponControllerBase RangedWeaponController =>
            weaponTransform != null ? weaponTransform.GetComponent<RangedWeaponControllerBase>() : null;

        public bool HasAimLiveTarget => _aimLiveTarget.HasValue;

        public bool UpdateAimLiveTarget => _isInAction;

        public LiveAimTarget AimLiveTarget => _aimLiveTarget.GetValueOrDefault();

        public bool FreeUpdateAnchorOnAction => freeUpdateAnchorOnAction;

        public float RotationModifier => rotationModifier;

        private bool IsMounted => _anchorHandle.HasValue && weaponTransform != null &&
                                  _anchorHandle.Value.transform != null && weaponTransform.parent == _anchorHandle.Value.transform;

        protected virtual void Start()
        {
            CreateWeaponInstance();

            if (rangedBehavior == null)
            {
                rangedBehavior = GetComponent<RangedWeaponBehavior>();
            }

            if (rangedBehavior != null)
            {
                rangedBehavior.Setup(this);
            }

            var controller = RangedWeaponController;
            if (controller != null)
            {
                controller.Setup(this);
            }

            UpdateFollow(true);
        }

        /// <summary>
        /// Winds down the kickback and keeps the weapon by its wielder while it attacks; otherwise,
        /// once the cooldown is over, it fires (its attack pattern) at the nearest enemy in its range.
        /// </summary>
        protected virtual void Update()
        {
            if (_kickbackTimer > 0f)
            {
                _kickbackTimer = Mathf.Max(0f, _kickbackTimer - Time.deltaTime);
            }

            if (_isInAction)
            {
                UpdateFollow(false);
            }
            else if (weaponTransform != null && TryActivateOnNearestTarget(out var target))
            {
                switch (attackPattern)
                {
                    case RangedAttackPattern.Shot:
                        AttackShot(target.position, target.entity);
                        break;
                    case RangedAttackPattern.ShotBurst:
                        AttackShotBurst(target.position, target.entity);
                        break;
                    case RangedAttackPattern.Thrown:
                        AttackThrown(target.position);
                        break;
                }
            }
        }

        protected virtual void OnDestroy()
        {
            if (sequence != null)
            {
                sequence.Kill();
                sequence = null;
            }

            ReleaseAnchor();
            DestroyProjectiles();

            if (weaponTransform != null)
            {
                Destroy(weaponTransform.gameObject);
            }

            DestroyLaterObjects();
        }

        /// <summary>
        /// Stops a running attack, gives the anchor back, hides the weapon and removes its
        /// projectiles.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            if (sequence != null)
            {
                sequence.Kill();
                sequence = null;
            }

            ReleaseAnchor();
            SetWeaponActive(false);
            DestroyProjectiles();
            if (_isInAction)
            {
                EndAction();
            }
        }

        /// <summary>
        /// Makes the hidden weapon instance, with its own emissive material when enabled.
        /// </summary>
        protected virtual void CreateWeaponInstance()
        {
            weaponTransform = Instantiate(protoPrefab).transform;

            if (enableWeaponEmission)
            {
                var meshRenderer = weaponTransform.GetComponentInChildren<MeshRenderer>();
                if (meshRenderer)
                {
                    var material = meshRenderer.material;
                    ConfigureMaterial(material);
                    DestroyLater(material);
                }
            }

            SetWeaponActive(false);
        }

        protected void ConfigureMaterial(Material material)
        {
            if (material != null)
            {
                material.SetFloat(WeaponEmissionIntensityID, weaponEmissionIntensity);
            }
        }

        protected void SetWeaponActive(bool active)
        {
            if (weaponTransform != null)
            {
                weaponTransform.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// One volley at the target.
        /// </summary>
        protected void AttackShot(Vector3 targetPosition, Entity targetEntity)
        {
            _burstMode = false;
            SetAimTarget(targetEntity);
            WeaponAttackShot(targetPosition, targetEntity);
        }

        /// <summary>
        /// burstCount volleys at the target, burstInterval apart.
        /// </summary>
        protected void AttackShotBurst(Vector3 targetPosition, Entity targetEntity)
        {
            _burstMode = true;
            SetAimTarget(targetEntity);
            WeaponAttackShot(targetPosition, targetEntity);
        }

        /// <summary>
        /// The weapon itself leaves its holder, arcs onto the target and comes back.
        /// </summary>
        protected void AttackThrown(Vector3 targetPosition)
        {
            if (weaponTransform == null)
            {
                return;
            }

            if (sequence != null)
            {
                sequence.Kill();
                sequence = null;
            }

            targetPosition.y = attackYPosition;
            _targetAttackPosition = targetPosition;
            ReleaseAnchor();
            UpdateFollow(true);

            var startPosition = weaponTransform.position;
            var direction = Flat(targetPosition - startPosition);
            if (direction != Vector3.zero)
            {
                weaponTransform.rotation = Quaternion.LookRotation(direction.normalized) * weaponShotType.weaponOffsetRotate;
            }

            BeginAction();
            SetWeaponActive(true);

            var newSequence = DOTween.Sequence();
            sequence = newSequence;
            newSequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                PlayAttackSFX();
            });
            newSequence.Append(weaponTransform.DOJump(targetPosition, throwHeight, 1, weaponShotType.weaponAppearDuration));
            newSequence.AppendCallback(() => BeginState(AttackState.DisappearAfter));
            newSequence.Append(weaponTransform.DOMove(startPosition, weaponShotType.weaponDisappearSpeed).SetEase(weaponShotType.weaponDisappearEase));
            newSequence.AppendCallback(() =>
            {
                sequence = null;
                SetWeaponActive(false);
                EndAction();
            });
        }

        /// <summary>
        /// Shows the weapon aimed at the target, fires the volley, keeps the weapon out for
        /// weaponAppearDuration and puts it away.
        /// </summary>
        protected virtual void WeaponAttackShot(Vector3 targetPosition, Entity targetEntity)
        {
            if (weaponTransform == null)
            {
                return;
            }

            if (sequence != null)
            {
                sequence.Kill();
                sequence = null;
            }

            targetPosition.y = attackYPosition;
            _targetAttackPosition = targetPosition;

            if (attachToPlayer && !_anchorHandle.HasValue && RequirePersistentAnchorForAttack())
            {
                _anchorHandle = _anchorProvider.GetPersistentAnchor(this);
                UpdatePosition();
            }

            UpdateFollow(true);
            var direction = Flat(targetPosition - weaponTransform.position);
            direction = direction == Vector3.zero ? transform.forward : direction.normalized;
            var jitter = weaponShotType.jitterWeaponRotateRandomAxis;
            var jitterRotate = Quaternion.Euler(Random.Range(-jitter.x, jitter.x), Random.Range(-jitter.y, jitter.y), Random.Range(-jitter.z, jitter.z));
            weaponTransform.rotation = Quaternion.LookRotation(direction) * jitterRotate * weaponShotType.weaponOffsetRotate;
            weaponTransform.localScale = weaponTransform.parent == null
                ? Vector3.one * weaponShotType.weaponScale
                : Vector3.one / weaponTransform.parent.lossyScale.x * weaponShotType.weaponScale;

            if (kickBackAmount > 0)
            {
                _kickbackDirection = -direction;
            }

            var controller = RangedWeaponController;
            if (controller != null)
            {
                controller.ResetState();
            }

            BeginAction();
            if (!IsUnHolsterRequired())
            {
                SetWeaponActive(true);
            }

            var newSequence = DOTween.Sequence();
            sequence = newSequence;
            if (controller != null && controller.HasAppearOverride)
            {
                newSequence.Append(controller.CreateAppearTween(weaponShotType.weaponAppearSpeed, weaponShotType.weaponAppearEase, targetPosition));
            }

            int shots = GetShotsPerAttack(out _);
            newSequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                _kickbackTimer = weaponShotType.weaponAppearSpeed;
                UpdateFollow(true);
                PlayAttackSFX();

                var spawnPosition = GetSpawnPosition();
                for (int s = 0; s < shots; s++)
                {
                    SpawnProjectile(targetEntity, spawnPosition, targetPosition, s, shots, true);
                }

                if (controller != null)
                {
                    controller.SetAttackState();
                }
            });
            newSequence.AppendInterval(weaponShotType.weaponAppearDuration);
            newSequence.AppendCallback(() => BeginState(AttackState.DisappearAfter));
            if (controller != null && controller.HasDisappearOverride)
            {
                newSequence.Append(controller.CreateDisappearTween(weaponShotType.weaponDisappearSpeed, weaponShotType.weaponDisappearEase));
            }

            newSequence.AppendCallback(() =>
            {
                sequence = null;
                if (!IsUnHolsterRequired())
                {
                    ReleaseAnchor();
                    SetWeaponActive(false);
                }

                EndAction();
            });
        }

        /// <summary>
        /// The number of projectiles this attack fires: a volley of the weapon's projectile count
        /// (at least one), burstCount volleys in burst mode; totalShots is the number this weapon
        /// has fired so far, these included.
        /// </summary>
        protected int GetShotsPerAttack(out int totalShots)
        {
            _volleyShots = 1;
            if (_instancedItem != null && _instancedItem.ItemData is InventoryWeaponData weaponData)
            {
                _volleyShots = Mathf.Max(1, Mathf.RoundToInt(WeaponStats.GetWeaponProjectiles(weaponData, _instancedItem.Rarity, _instancedItem)));
            }

            int shots = _volleyShots;
            if (_burstMode)
            {
                shots *= Mathf.Max(1, burstCount);
            }

            _shotCount += shots;
            totalShots = _shotCount;
            return shots;
        }

        /// <summary>
        /// Where projectiles leave the weapon.
        /// </summary>
        protected Vector3 GetSpawnPosition()
        {
            return weaponTransform != null ? weaponTransform.TransformPoint(spawnOffset) : transform.position;
        }

        /// <summary>
        /// Fires shot shotIndex of shotCount from spawnPosition toward targetPosition: the shots of
        /// a volley fan out spreadAngle apart, and in burst mode each volley leaves burstInterval
        /// after the previous one. The projectile flies straight for its lifetime, its casting
        /// entity with it.
        /// </summary>
        protected void SpawnProjectile(Entity targetEntity, Vector3 spawnPosition, Vector3 targetPosition, int shotIndex, int shotCount, bool playMuzzle)
        {
            if (projectilePrefab == null)
            {
                return;
            }

            int perVolley = _burstMode ? _volleyShots : Mathf.Max(1, shotCount);
            int volley = shotIndex / perVolley;
            int indexInVolley = shotIndex % perVolley;

            var direction = Flat(targetPosition - spawnPosition);
            direction = direction == Vector3.zero ? transform.forward : direction.normalized;
            var angle = (indexInVolley - (Mathf.Min(perVolley, shotCount) - 1) * 0.5f) * spreadAngle;
            var rotation = Quaternion.LookRotation(Quaternion.Euler(0f, angle, 0f) * direction);
            var velocity = rotation * Vector3.forward * projectileSpeed;

            var projectile = Instantiate(projectilePrefab);
            projectile.transform.SetPositionAndRotation(spawnPosition, rotation);
            _projectiles.Add(projectile);

            var launchPosition = spawnPosition;
            var flight = DOTween.Sequence();
            float delay = volley * burstInterval;
            if (delay > 0f)
            {
                projectile.SetActive(false);
                flight.AppendInterval(delay);
                flight.AppendCallback(() =>
                {
                    launchPosition = GetSpawnPosition();
                    if (projectile != null)
                    {
                        projectile.transform.position = launchPosition;
                        projectile.SetActive(true);
                    }
                });
            }

            if (playMuzzle && muzzleID != MuzzleID.None)
            {
                flight.AppendCallback(() =>
                {
                    _impactSpawner ??= CoreLifetimeScope.SharedContainer.Resolve<IImpactSpawner>();
                    _impactSpawner.SpawnMuzzle(muzzleID, launchPosition, rotation);
                });
            }

            var castingEntity = Entity.Null;
            flight.AppendCallback(() => castingEntity = SpawnCastingEntity(launchPosition));
            flight.Append(DOTween.To(() => 0f, time =>
            {
                if (projectile != null)
                {
                    projectile.transform.position = launchPosition + velocity * time;
                    FollowProjectile(castingEntity, projectile);
                }
            }, projectileLifetime, projectileLifetime).SetEase(Ease.Linear));
            flight.AppendCallback(() =>
            {
                _projectiles.Remove(projectile);
                _projectileTweens.Remove(flight);
                if (projectile != null)
                {
                    Destroy(projectile);
                }
            });
            _projectileTweens.Add(flight);
        }

        /// <summary>
        /// A casting entity at the position carrying the weapon's hit for the projectile's
        /// lifetime; Entity.Null without a casting prefab.
        /// </summary>
        private Entity SpawnCastingEntity(Vector3 position)
        {
            if (castingEntityPrefab == null)
            {
                return Entity.Null;
            }

            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            if (_castingPrefabEntity == Entity.Null)
            {
                _castingPrefabEntity = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>().ConvertEntity(castingEntityPrefab);
            }

            var entity = entityManager.Instantiate(_castingPrefabEntity);
            SetWeaponHit(entity);
            entityManager.SetComponentData(entity, new Translation { Value = position });
            entityManager.AddComponentData(entity, new LifeTimeComponent { lifetime = projectileLifetime, totalLifetime = projectileLifetime });
            return entity;
        }

        /// <summary>
        /// Keeps the casting entity on its projectile; the projectile is hidden once its attack is
        /// spent.
        /// </summary>
        private static void FollowProjectile(Entity castingEntity, GameObject projectile)
        {
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            if (castingEntity == Entity.Null || !entityManager.Exists(castingEntity))
            {
                return;
            }

            entityManager.SetComponentData(castingEntity, new Translation { Value = projectile.transform.position });
            if (entityManager.GetComponentData<AttackComponent>(castingEntity).spent)
            {
                projectile.SetActive(false);
            }
        }

        /// <summary>
        /// Keeps an unmounted weapon at its hold point by the wielder (at once, or catching up at
        /// followSpeed), pushed back by the kickback after a shot. A mounted weapon is carried by
        /// its anchor.
        /// </summary>
        protected void UpdateFollow(bool immediate)
        {
            if (weaponTransform == null || IsMounted)
            {
                return;
            }

            var target = transform.TransformPoint(followOffset);
            if (_kickbackTimer > 0f && weaponShotType.weaponAppearSpeed > 0f)
            {
                target += _kickbackDirection * kickBackAmount * (_kickbackTimer / weaponShotType.weaponAppearSpeed);
            }

            weaponTransform.position = immediate
                ? target
                : Vector3.Lerp(weaponTransform.position, target, Mathf.Clamp01(Time.deltaTime * followSpeed));
        }

        /// <summary>
        /// Puts the weapon on its persistent anchor, which then carries it.
        /// </summary>
        protected void UpdatePosition()
        {
            if (weaponTransform == null || !_anchorHandle.HasValue || _anchorProvider == null)
            {
                return;
            }

            _anchorProvider.Mount(_anchorHandle.Value, weaponTransform);
        }

        protected bool RequirePersistentAnchorForAttack()
        {
            return requirePersistentAnchor && _anchorProvider != null;
        }

        protected bool IsUnHolsterRequired()
        {
            return unHolsterRequired;
        }

        public void AimAt(Vector3 position)
        {
            _targetAttackPosition = position;
            if (weaponTransform == null)
            {
                return;
            }

            var direction = Flat(position - weaponTransform.position);
            if (direction != Vector3.zero)
            {
                weaponTransform.rotation = Quaternion.LookRotation(direction.normalized) * weaponShotType.weaponOffsetRotate;
            }
        }

        public void ClearAim()
        {
            _aimLiveTarget = null;
        }

        public float? CustomSpeedSimulation(float distance)
        {
            return customSimulationSpeed > 0f ? customSimulationSpeed : (float?)null;
        }

        private static Vector3 Flat(Vector3 vector)
        {
            return new Vector3(vector.x, 0f, vector.z);
        }

        private void SetAimTarget(Entity targetEntity)
        {
            _aimLiveTarget = targetEntity == Entity.Null ? (LiveAimTarget?)null : new LiveAimTarget { entity = targetEntity };
        }

        /// <summary>
        /// Gives the persistent anchor back and takes the weapon off it.
        /// </summary>
        private void ReleaseAnchor()
        {
            if (!_anchorHandle.HasValue)
            {
                return;
            }

            if (IsMounted)
            {
                weaponTransform.SetParent(null, true);
            }

            if (_anchorProvider != null)
            {
                _anchorProvider.ReleasePersistentAnchor(_anchorHandle.Value);
            }

            _anchorHandle = null;
        }

        private void DestroyProjectiles()
        {
            foreach (var tween in _projectileTweens)
            {
                tween.Kill();
            }

            _projectileTweens.Clear();

            foreach (var projectile in _projectiles)
            {
                if (projectile != null)
                {
                    Destroy(projectile);
                }
            }

            _projectiles.Clear();
        }
    }
}
