using System.Collections.Generic;
using Ara;
using DG.Tweening;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// A melee weapon: an instance of protoPrefab is shown for each attack, moved along a slash
    /// curve or thrust from an anchor to the target, then hidden again. An attack runs as one
    /// sequence: BeginAction (state Anticipate), the anticipation, BeginState(Attack) with the
    /// trails and the casting entity on, the attack, BeginState(DisappearAfter), the disappear
    /// effect, then TurnOffEntities and EndAction.
    /// </summary>
    public class StandardMeleeWeapon : ItemPlayerBase
    {
        protected static readonly int DissolveIntensityID = Shader.PropertyToID("_DissolveIntensity");
        protected static readonly int WeaponEmissionIntensityID = Shader.PropertyToID("_EmissionIntensity");

        /// <summary>
        /// The thrust's timing; tween is the profile of the eased thrust.
        /// </summary>
        [System.Serializable]
        public struct ThrustTiming
        {
            public TimingProfile tween;
        }

        [Header("Weapon")]
        [SerializeField] protected GameObject protoPrefab;
        /// <summary>Rest position of the instance in the anchor container's space.</summary>
        [SerializeField] protected Vector3 initAnchoredPosition;
        [SerializeField] protected AttackPattern attackPattern;
        [SerializeField] protected SlashMirrorMode mirrorMode;
        [SerializeField] protected MeleeWeaponBehavior attackBehavior;
        [SerializeField] protected List<AttackTrigger> triggers = new List<AttackTrigger>();
        [SerializeField] protected float attackYPosition = 1f;
        /// <summary>Roll of the weapon mesh around its forward axis, in degrees.</summary>
        [SerializeField] protected float rotationWeaponAxisZ;
        [SerializeField] private float weaponEmissionIntensity = 1f;
        [SerializeField] private GameObject castingEntityPrefab;

        [Header("Slash")]
        [SerializeField] protected TargetingConfiguration targetingConfiguration;
        [SerializeField] protected CurveConfiguration curveConfiguration;
        [SerializeField] protected VectorStream3 slashCurve = new VectorStream3();
        [SerializeField] protected VectorStream3 slashLookAtCurve = new VectorStream3();
        [SerializeField] protected TimingProfile slashTimingProfile;
        /// <summary>While anticipating, the slash moves with the wielder.</summary>
        [SerializeField] protected bool slashFollowHero;

        [Header("Thrust")]
        [SerializeField] protected ThrustTiming timingProfile;
        [SerializeField] private bool followHero;
        /// <summary>How far the thrust draws back from its anchor before striking.</summary>
        [SerializeField] private float thrustAnticipateDistance = 0.5f;

        protected Transform _attackTransform;
        protected Material _weaponMaterial;
        protected Vector3 _defaultScale = Vector3.one;
        protected Sequence _sequence;
        protected bool _currentMirrorState;
        protected readonly List<AttackTrigger> _activeTriggers = new List<AttackTrigger>();
        protected WeaponTrailInfo _trailInfo;
        protected Vector3 _attackPosGizmo;
        protected Vector3 _followOrigin;
        protected Vector3 _followTranslation;
        private AraTrail[] _trails = new AraTrail[0];
        private Entity _castingPrefabEntity = Entity.Null;
        private Entity _castingEntity = Entity.Null;

        /// <summary>Whether the thrust moves with the wielder while it appears.</summary>
        protected bool _followHero => followHero;

        /// <summary>Position of the wielder the attack is made from.</summary>
        protected Vector3 Origin => transform.position;

        /// <summary>The anchor provider's container, or this object when there is none.</summary>
        protected Transform ContainerTransform
        {
            get
            {
                if (_anchorProvider != null && _anchorProvider.ContainerTransform != null)
                {
                    return _anchorProvider.ContainerTransform;
                }

                return transform;
            }
        }

        /// <summary>Rest position of the instance in the container's space.</summary>
        public Vector3 AnchoredPosition { get; set; }

        protected virtual void Start()
        {
            AnchoredPosition = initAnchoredPosition;
            CreateWeaponInstance();
            if (attackBehavior == null)
            {
                attackBehavior = GetComponent<MeleeWeaponBehavior>();
            }

            if (attackBehavior != null)
            {
                attackBehavior.Setup(this);
            }

            if (mirrorMode == SlashMirrorMode.RandomizeOnBegin)
            {
                _currentMirrorState = Random.Range(0f, 1f) < 0.5f;
            }
        }

        /// <summary>
        /// While an attack runs, the wielder's movement since the attack began is kept in
        /// _followTranslation for attacks that follow it. Otherwise, once the cooldown is over, the
        /// weapon slashes or thrusts (its attack pattern) at the nearest enemy in its range.
        /// </summary>
        protected virtual void Update()
        {
            if (_isInAction && _followHero)
            {
                _followTranslation = Origin - _followOrigin;
            }

            if (!_isInAction && _attackTransform != null && TryActivateOnNearestTarget(out var target))
            {
                if (attackPattern == AttackPattern.Slash)
                {
                    SlashAttack(target.position, target.entity);
                }
                else
                {
                    ThrustAttack(target.position);
                }
            }
        }

        protected virtual void OnDestroy()
        {
            if (_sequence != null)
            {
                _sequence.Kill();
                _sequence = null;
            }

            DestroyCastingEntity();

            if (_attackTransform != null)
            {
                Destroy(_attackTransform.gameObject);
            }

            DestroyLaterObjects();
        }

        /// <summary>
        /// Stops a running attack and hides the instance.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            KillSequence();
            TurnOffEntities(true, true);
        }

        /// <summary>
        /// Makes the hidden instance that the attacks move, with its own material and trails.
        /// </summary>
        protected virtual void CreateWeaponInstance()
        {
            var obj = Instantiate(protoPrefab);
            _attackTransform = obj.transform;
            _defaultScale = _attackTransform.localScale;
            _attackTransform.position = ContainerTransform.TransformPoint(AnchoredPosition);

            var meshRenderer = obj.GetComponentInChildren<MeshRenderer>();
            if (meshRenderer != null)
            {
                _weaponMaterial = meshRenderer.material;
                ConfigureMaterial(_weaponMaterial);
                DestroyLater(_weaponMaterial);
            }

            ConfigureTrails(obj);
            TurnOffEntities(true, true);
        }

        /// <summary>
        /// The instance's material starts undissolved, at the weapon's emission.
        /// </summary>
        protected void ConfigureMaterial(Material material)
        {
            if (material == null)
            {
                return;
            }

            material.SetFloat(DissolveIntensityID, 0f);
            material.SetFloat(WeaponEmissionIntensityID, weaponEmissionIntensity);
        }

        /// <summary>
        /// Collects the trails of the instance; they stay off until ActivateTrails.
        /// </summary>
        protected void ConfigureTrails(GameObject instance)
        {
            _trails = instance.GetComponentsInChildren<AraTrail>(true);
            foreach (var trail in _trails)
            {
                trail.emit = false;
            }
        }

        /// <summary>
        /// Starts fresh trails behind the instance.
        /// </summary>
        protected void ActivateTrails()
        {
            foreach (var trail in _trails)
            {
                if (trail != null)
                {
                    trail.points.Clear();
                    trail.emit = true;
                }
            }
        }

        /// <summary>
        /// The trails stop growing; the points laid stay until they expire.
        /// </summary>
        protected void StopTrails()
        {
            foreach (var trail in _trails)
            {
                if (trail != null)
                {
                    trail.emit = false;
                }
            }
        }

        /// <summary>
        /// Puts the casting entity, which deals the weapon's hits, on the instance, carrying the
        /// weapon's damage.
        /// </summary>
        protected virtual void TurnOnCastingEntity()
        {
            if (castingEntityPrefab == null || _attackTransform == null)
            {
                return;
            }

            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            if (_castingPrefabEntity == Entity.Null)
            {
                _castingPrefabEntity = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>().ConvertEntity(castingEntityPrefab);
            }

            DestroyCastingEntity();
            _castingEntity = entityManager.Instantiate(_castingPrefabEntity);

            SetWeaponHit(_castingEntity);
            SyncCastingEntity();
        }

        /// <summary>
        /// Hides the instance and/or removes the casting entity.
        /// </summary>
        protected virtual void TurnOffEntities(bool turnOffGameObject, bool turnOffCastingEntity)
        {
            if (turnOffGameObject && _attackTransform != null)
            {
                _attackTransform.gameObject.SetActive(false);
            }

            if (turnOffCastingEntity)
            {
                DestroyCastingEntity();
            }
        }

        /// <summary>
        /// Called as the running attack moves the instance; the casting entity is kept on it.
        /// </summary>
        protected void UpdateAttackProgress(float progress)
        {
            SyncCastingEntity();
        }

        /// <summary>
        /// Called at each step of a curve-driven attack phase (t is its normalized time).
        /// </summary>
        protected void UpdateAnimationCurveProgress(float t)
        {
            UpdateAttackProgress(t);
        }

        /// <summary>
        /// The mirror side of the next slash: alternating for ALTERNATE and RandomizeOnBegin,
        /// never mirrored otherwise.
        /// </summary>
        protected bool DetermineMirrorState()
        {
            switch (mirrorMode)
            {
                case SlashMirrorMode.ALTERNATE:
                case SlashMirrorMode.RandomizeOnBegin:
                    return !_currentMirrorState;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Shows the instance at the source, pointing at the target, and gives the point it draws
        /// back to before striking.
        /// </summary>
        protected void ThrustAttackPreparation(Vector3 sourcePosition, Vector3 targetPosition, out Vector3 anticipatePosition)
        {
            var direction = (targetPosition - sourcePosition).normalized;
            if (direction == Vector3.zero)
            {
                direction = transform.forward;
            }

            anticipatePosition = sourcePosition - direction * thrustAnticipateDistance;

            _attackTransform.position = sourcePosition;
            _attackTransform.rotation = Quaternion.LookRotation(direction, Vector3.up) * Quaternion.Euler(0, 0, rotationWeaponAxisZ);
            _attackTransform.localScale = _defaultScale;
            _attackTransform.gameObject.SetActive(true);
        }

        /// <summary>
        /// A slash along slashCurve, laid so that its anchor point falls on the target.
        /// </summary>
        protected virtual void SlashAttack(Vector3 position, Entity attackEntity)
        {
            KillSequence();
            _activeTriggers.Clear();
            _activeTriggers.AddRange(triggers);

            var flatDirection = position - Origin;
            flatDirection.y = 0f;
            var dir = flatDirection == Vector3.zero ? transform.forward : flatDirection.normalized;

            var targetPosition = position;
            targetPosition.y = targetingConfiguration.enableYPinning ? targetingConfiguration.pinYPosition : attackYPosition;

            _currentMirrorState = DetermineMirrorState();
            _attackPosGizmo = targetPosition;
            _followOrigin = Origin;
            _followTranslation = Vector3.zero;
            BeginAction();

            var rotationAngle = Random.Range(curveConfiguration.rotationRandomRange.x, curveConfiguration.rotationRandomRange.y);
            var roll = Quaternion.Euler(0, 0, _currentMirrorState ? -rotationAngle : rotationAngle);
            if (_currentMirrorState)
            {
                roll = Quaternion.Euler(0, 0, 180) * roll;
            }

            // The curve's anchor point is brought onto the (handle-adjusted) target.
            targetPosition -= dir * curveConfiguration.handleAdjustmentDistance;
            var unrolled = Matrix4x4.TRS(targetPosition + curveConfiguration.pivotTranslation, Quaternion.LookRotation(dir), Vector3.one);
            var anchor = unrolled.MultiplyPoint3x4(slashCurve.Sample(curveConfiguration.anchorValue)) - targetPosition;
            anchor.y = 0f;
            targetPosition -= dir * anchor.magnitude;
            var slashRot = Quaternion.LookRotation(dir) * roll;
            var curveTransform = Matrix4x4.TRS(targetPosition + curveConfiguration.pivotTranslation, slashRot, Vector3.one);

            void PlaceOnCurve(float x)
            {
                var point = curveTransform.MultiplyPoint3x4(slashCurve.Sample(x));
                var lookPoint = curveTransform.MultiplyPoint3x4(slashLookAtCurve.Sample(x));
                if (slashFollowHero && _attackState == AttackState.Anticipate)
                {
                    _followTranslation = Origin - _followOrigin;
                }

                var facing = point - lookPoint;
                _attackTransform.position = point + _followTranslation;
                if (facing != Vector3.zero)
                {
                    _attackTransform.rotation = Quaternion.LookRotation(facing) * Quaternion.Euler(0, 0, rotationWeaponAxisZ);
                }
            }

            void FireTriggers(float t)
            {
                var trigger = _activeTriggers.Find(x => x.triggerMode == AttackTrigger.AttackTriggerMode.Time && x.triggerNormalizedValue <= t);
                if (trigger == null)
                {
                    return;
                }

                _activeTriggers.Remove(trigger);
                if (attackBehavior != null && attackBehavior.IsBehaviorDefined(AttackBehaviorID.Trigger))
                {
                    attackBehavior.AttackTrigger(trigger, new AttackTriggerData
                    {
                        attackPosition = position + _followTranslation,
                        attackDirection = dir,
                        slashRotation = slashRot
                    });
                }
            }

            _trailInfo = new WeaponTrailInfo
            {
                position = targetPosition,
                direction = dir,
                rotation = slashRot,
                pattern = TrailPattern.Curve
            };

            _attackTransform.localScale = _defaultScale;
            _attackTransform.gameObject.SetActive(true);
            if (_weaponMaterial != null)
            {
                _weaponMaterial.SetFloat(DissolveIntensityID, 0f);
            }

            var profile = slashTimingProfile;
            PlaceOnCurve(profile.anticipateStart);

            _sequence = DOTween.Sequence();
            if (profile.anticipateMode == TimingProfile.TimingMode.Tween)
            {
                _sequence.Append(DOTween.To(() => profile.anticipateStart, PlaceOnCurve, 0f, profile.anticipateSpeed).SetEase(profile.anticipateEase));
            }
            else
            {
                _sequence.Append(DOTween.To(() => 0f, t =>
                {
                    UpdateAnimationCurveProgress(t);
                    PlaceOnCurve(EvaluateCurve(profile.anticipateCurve, t, profile.anticipateStart * (1f - t)));
                }, 1f, profile.anticipateSpeed));
            }

            _sequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                _trailInfo.position += _followTranslation;
                TurnOnCastingEntity();
                ActivateTrails();
                PlayAttackSFX();
            });

            _sequence.Append(DOTween.To(() => 0f, t =>
            {
                FireTriggers(t);
                UpdateAnimationCurveProgress(t);
                PlaceOnCurve(profile.attackMode == TimingProfile.TimingMode.Tween ? t : EvaluateCurve(profile.attackCurve, t, t));
            }, 1f, profile.attackSpeed).SetEase(profile.attackMode == TimingProfile.TimingMode.Tween ? profile.attackEase : Ease.Linear));

            AppendDisappear(profile);
        }

        /// <summary>
        /// A straight thrust from a temporary anchor to the target.
        /// </summary>
        protected virtual void ThrustAttack(Vector3 position, float range = 0f)
        {
            KillSequence();
            var profile = timingProfile.tween;

            position.y = attackYPosition;
            var sourcePos = _anchorProvider != null ? _anchorProvider.GetTemporaryAnchor(1) : ContainerTransform.TransformPoint(AnchoredPosition);
            var targetPosition = position;
            if (range > 0f && Vector3.Distance(sourcePos, targetPosition) > range)
            {
                targetPosition = sourcePos + (targetPosition - sourcePos).normalized * range;
            }

            _attackPosGizmo = targetPosition;
            _followOrigin = Origin;
            _followTranslation = Vector3.zero;
            BeginAction();

            ThrustAttackPreparation(sourcePos, targetPosition, out var anticipatePos);
            _trailInfo = new WeaponTrailInfo
            {
                position = targetPosition,
                direction = targetPosition - sourcePos,
                rotation = _attackTransform.rotation,
                pattern = TrailPattern.Straight
            };

            if (_weaponMaterial != null)
            {
                _weaponMaterial.SetFloat(DissolveIntensityID, 0f);
            }

            _sequence = DOTween.Sequence();
            _sequence.Append(DOTween.To(() => 0f, t =>
            {
                _attackTransform.position = Vector3.Lerp(sourcePos, anticipatePos, t) + _followTranslation;
                UpdateAttackProgress(t);
            }, 1f, profile.appearSpeed).SetEase(profile.anticipateEase));

            _sequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                TurnOnCastingEntity();
                ActivateTrails();
                PlayAttackSFX();
            });

            _sequence.Append(DOTween.To(() => 0f, t =>
            {
                _attackTransform.position = Vector3.Lerp(anticipatePos, targetPosition, t);
                _trailInfo.position = _attackTransform.position;
                UpdateAttackProgress(t);
            }, 1f, profile.attackSpeed).SetEase(profile.attackEase));

            AppendDisappear(profile);
        }

        /// <summary>
        /// Ends the attack's sequence with its disappear effect, then hides the instance and ends
        /// the action.
        /// </summary>
        private void AppendDisappear(TimingProfile profile)
        {
            _sequence.AppendCallback(() =>
            {
                StopTrails();
                TurnOffEntities(false, true);
                BeginState(AttackState.DisappearAfter);
            });

            switch (profile.disappearType)
            {
                case TimingProfile.EffectType.Dissolve:
                    if (_weaponMaterial != null)
                    {
                        _sequence.Append(_weaponMaterial.DOFloat(1f, DissolveIntensityID, profile.disappearSpeed).SetEase(profile.disappearEase));
                    }
                    else
                    {
                        _sequence.AppendInterval(profile.disappearSpeed);
                    }

                    break;
                case TimingProfile.EffectType.Fade:
                    _sequence.AppendInterval(profile.disappearSpeed);
                    break;
                default:
                    _sequence.Append(_attackTransform.DOScale(Vector3.zero, profile.disappearSpeed).SetEase(profile.disappearEase));
                    break;
            }

            _sequence.AppendCallback(() =>
            {
                TurnOffEntities(true, true);
                _attackTransform.localScale = _defaultScale;
                EndAction();
                _sequence = null;
            });
        }

        private void KillSequence()
        {
            if (_sequence != null)
            {
                _sequence.Kill();
                _sequence = null;
                StopTrails();
                TurnOffEntities(true, true);
                EndAction();
            }
        }

        private static float EvaluateCurve(AnimationCurve curve, float t, float fallback)
        {
            return curve != null ? curve.Evaluate(t) : fallback;
        }

        private void SyncCastingEntity()
        {
            if (_castingEntity == Entity.Null || _attackTransform == null)
            {
                return;
            }

            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            if (!entityManager.Exists(_castingEntity))
            {
                _castingEntity = Entity.Null;
                return;
            }

            entityManager.SetComponentData(_castingEntity, new Translation { Value = _attackTransform.position });
            entityManager.SetComponentData(_castingEntity, new Rotation { Value = _attackTransform.rotation });
        }

        private void DestroyCastingEntity()
        {
            if (_castingEntity == Entity.Null)
            {
                return;
            }

            var world = World.DefaultGameObjectInjectionWorld;
            if (world != null && world.EntityManager.Exists(_castingEntity))
            {
                world.EntityManager.DestroyEntity(_castingEntity);
            }

            _castingEntity = Entity.Null;
        }
    }
}
