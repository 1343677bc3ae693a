/*
 * A boss ranged weapon driven from outside rather than every frame: Update is empty and SetAttack
 * passes a chosen pattern to the inherited attack methods. The mounting manager, anchoring manager
 * and damage are set through write-only properties before attacks run. WeaponAttackShot aims and
 * scales the spawned weapon and asks the mounting manager to hide the mounted item. It then builds
 * a DOTween sequence: an optional appear tween, a callback that fires the projectiles, a timing
 * tween joined to it, an optional disappear tween, and a closing callback. That last callback
 * releases the anchor, turns the weapon off and shows the mounted item again.
 */
using DG.Tweening;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public class FinalBossRangedWeapon : StandardRangedWeapon
    {
        private MountingManager _mountingManager;
        private FinalBossAnchoringManager _anchoringManager;
        private float _damage;

        public MountingManager MountingManager
        {
            set { _mountingManager = value; }
        }

        public FinalBossAnchoringManager AnchoringManager
        {
            set { _anchoringManager = value; }
        }
        
        public float Damage
        {
            set {_damage = value;}
        }

        public RangedAttackPattern AttackPattern
        {
            get { return attackPattern; }
        }
        
        /// <summary>
        /// Patterns outside these three cases do nothing. Shot and burst get Entity.Null, so they
        /// aim at the position alone.
        /// </summary>
        public void SetAttack(Vector3 position, RangedAttackPattern attackPattern)
        {
            switch(attackPattern)
            {
                case RangedAttackPattern.Shot:
                {
                    AttackShot(position, Entity.Null);
                }
                    break;

                case RangedAttackPattern.Thrown:
                {
                    AttackThrown(position);
                }
                    break;
                
                case RangedAttackPattern.ShotBurst:
                {
                    AttackShotBurst(position, Entity.Null);
                }
                    break;
            }
        }

        protected override void Start()
        {
            // Runs before the behavior and controller Setup calls, so weaponTransform already
            // exists when they are made.
            CreateWeaponInstance();

            // Falls back to a RangedWeaponBehavior on the same GameObject only when none was
            // assigned.
            if (rangedBehavior == null)
            {
                var behavior = GetComponent<RangedWeaponBehavior>();
                if (behavior)
                    rangedBehavior = behavior;
            }

            if (rangedBehavior != null)
                rangedBehavior.Setup(this);
            
            var controller = RangedWeaponController;
            if (controller != null)
                controller.Setup(this);
        }

        protected override void CreateWeaponInstance()
        {
            weaponTransform = Instantiate(protoPrefab).transform;

            if (enableWeaponEmission)
            {
                var meshRenderer = weaponTransform.GetComponentInChildren<MeshRenderer>();
                if (meshRenderer)
                {
                    // Reading .material gives this renderer its own material copy, so
                    // ConfigureMaterial leaves the prefab's shared material alone. The copy is
                    // then passed to DestroyLater.
                    var material = meshRenderer.material;
                    ConfigureMaterial(material);
                    DestroyLater(material);
                }
            }
            
            // The weapon starts hidden, and an attack turns it on.
            SetWeaponActive(false);
        }

        /// <summary>
        /// Left empty, and base.Update is not called, so no per-frame base logic runs.
        /// </summary>
        protected override void Update()
        {
        }

        protected override void BeginAction()
        {
            _isInAction = true;
            _attackState = AttackState.None; 
            
            _mountingManager.HideItem(_instancedItem);
        }

        protected override void EndAction()
        {
            _isInAction = false;
            
            _mountingManager.ShowItem(_instancedItem);
        }

        protected override void WeaponAttackShot(Vector3 targetPosition, Entity targetEntity)
        {
            var position = weaponTransform.position;
            // The target is flattened to attackYPosition before the aim direction is taken from
            // it.
            targetPosition.y = attackYPosition;
            _targetAttackPosition = targetPosition;
            
            var direction = Vector3.Normalize((targetPosition - position).ToPinnedY());
            // Each axis gets a random angle in [-jitter, jitter]. For example, jitter (0, 10, 0)
            // turns the yaw by up to ±10°. The final rotation applies the look direction, then the
            // jitter, then the fixed weaponOffsetRotate.
            var jitter = weaponShotType.jitterWeaponRotateRandomAxis;
            var randomX = UnityEngine.Random.Range(-jitter.x, jitter.x);
            var randomY = UnityEngine.Random.Range(-jitter.y, jitter.y);
            var randomZ = UnityEngine.Random.Range(-jitter.z, jitter.z);
            var jitterRotate = Quaternion.Euler(randomX, randomY, randomZ);
            var weaponRotate = Quaternion.LookRotation(direction) * jitterRotate * weaponShotType.weaponOffsetRotate;

            var weaponObject = weaponTransform.gameObject;
            weaponTransform.rotation = weaponRotate;
            if (weaponTransform.parent == null)
            {
                weaponTransform.localScale = Vector3.one * weaponShotType.weaponScale;
            }
            else
            {
                // Dividing by the parent's lossyScale.x keeps the world size at weaponScale. For
                // example, parent scale 2 and weaponScale 1 give local scale 0.5. Only the x
                // component is read, so this holds for a parent scaled evenly on all axes.
                weaponTransform.localScale = Vector3.one / weaponTransform.parent.lossyScale.x * weaponShotType.weaponScale;
            }

            RangedWeaponControllerBase rangedController = weaponObject.GetComponent<RangedWeaponControllerBase>();

            if (kickBackAmount > 0)
            {
                // Kickback points opposite the aim, and is only set when kickBackAmount is
                // positive.
                _kickbackDirection = -direction;
            }

            if (attachToPlayer)
            {
                // An anchor is requested only when none is held. Later shots reuse it until the
                // closing callback releases it.
                if (!_anchorHandle.HasValue && RequirePersistentAnchorForAttack())
                {
                    _anchorHandle = _anchoringManager.GetPersistentAnchor(this);
                    UpdatePosition();
                }

                _kickbackTimer = weaponShotType.weaponAppearSpeed;
            }

            if (rangedController)
                rangedController.ResetState();
            
            // Runs before the weapon is turned on, so the mounted item is hidden when the spawned
            // weapon appears.
            BeginAction();
            
            // When unholstering is needed, the weapon is not turned on here, and the closing
            // callback does not turn it off or release the anchor.
            if (!IsUnHolsterRequired())
            {
                SetWeaponActive(true);
            }
            
            Sequence newSequence = DOTween.Sequence();
            // The running sequence is kept in the field and set back to null by the closing
            // callback.
            sequence = newSequence;

            Tween appearTween = null;
            if (rangedController != null)
            {
                if (rangedController.HasAppearOverride)
                {
                    appearTween = rangedController.CreateAppearTween(
                        weaponShotType.weaponAppearSpeed,
                        weaponShotType.weaponAppearEase,
                        targetPosition);
                }
            }

            Tween disappearTween = null;
            if (rangedController != null)
            {
                if (rangedController.HasDisappearOverride)
                {
                    disappearTween = rangedController.CreateDisappearTween(
                        weaponShotType.weaponDisappearSpeed,
                        weaponShotType.weaponDisappearEase);
                }
            }

            // Appended first, so projectiles fire only after the appear tween has finished.
            if (appearTween != null)
            {
                newSequence.Append(appearTween);
            }

            int totalShots;
            // shots is read once while the sequence is built, and the callback uses that value.
            int shots = GetShotsPerAttack(out totalShots);

            newSequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                
                UpdateFollow(true);
                
                PlayAttackSFX();

                Vector3 spawnPosition = GetSpawnPosition();

                for (int s = 0; s < shots; s++)
                {
                    // Every projectile shares one spawn position and target. Each gets its index s
                    // out of shots.
                    SpawnProjectile(Entity.Null, spawnPosition, targetPosition, s, shots, true);
                }
                
                if (rangedController)
                {
                    rangedController.SetAttackState();
                }
            });

            // The getter and setter do nothing, so this tween only adds time. Joined to the
            // zero-length callback, it holds the sequence for weaponAppearDuration before the
            // disappear tween starts.
            newSequence.Join(
                DOTween.To(() => 0.0F, x => { x = 0.0F; }, 1.0F, weaponShotType.weaponAppearDuration));
            
            if (disappearTween != null)
            {
                newSequence.Append(disappearTween);
            }

            newSequence.AppendCallback(() =>
            {
                sequence = null;
                
                if (!IsUnHolsterRequired())
                {
                    if (_anchorHandle.HasValue)
                        _anchorProvider.ReleasePersistentAnchor(_anchorHandle.Value);

                    _anchorHandle = null;
                    
                    SetWeaponActive(false);
                }
                
                // Called last, after the weapon is hidden, so the mounted item comes back once the
                // attack is over.
                EndAction();
            });
        }
        
        public void ResetWeaponFallDown()
        {
           
        }
    }
}
