/*
 * Concrete boss controller that follows a final boss entity, keeps its health bar in place and
 * reports collector events. SetUp resolves the collector provider and must run before the first
 * ready Update. Each Update takes one of three paths. While the hero is dead but the boss lives,
 * only the bar's position follows the boss. Once the entity is gone or isDead is set, ShutDown
 * clears keepAlive and destroys the bar and this object. Otherwise it checks for death, checks the
 * status-effect combo and refreshes the bar.
 */
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using MoreMountains.Tools;
using Sirenix.OdinInspector;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class BossLevel10Controller : BossControllerBase
    {
        /// <summary>
        /// Stays false until Start has run base.Start, which assigns entityManager. Until then,
        /// IsReady and the missing-entity shutdown in Update stay off.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Set by CheckBossDie, by HandleOnVictory or when the entity vanishes; the next ready
        /// Update then calls ShutDown.
        /// </summary>
        private bool isDead = false;
        
        /// <summary>
        /// Starts as 0 and takes the value of each state entered; UpdateHealthBar refreshes only
        /// while it equals StateID.Default.
        /// </summary>
        private StateID _currentStateID = 0;
        private IGameStateProvider _gameStateProvider;

		private IUnlockStatusProvider _collectorManager;
        
        public override float HealthProgress
        {
            get
            {
                if (IsReady)
                {
                    UnitStatComponent aStatComponent = entityManager.GetComponentData<UnitStatComponent>(bossEntity);
                    // Example: health 250 with maxHealth 1000 gives 0.25. A maxHealth of 0 gives
                    // infinity or NaN under float division.
                    return aStatComponent.health / aStatComponent.maxHealth;
                }

                return 0.0f;
            }
        }

        public override Vector3 BossPosition
        {
            get
            {
                // Position is still read while the hero is dead and the boss lives, so the bar can
                // keep following the boss; otherwise Vector3.one is returned.
                if (IsReady || (CharacterManager.Instance.IsHeroDead && entityManager.Exists(bossEntity) && !isDead))
                {
                    return entityManager.GetComponentData<Translation>(bossEntity).Value;
                }
                
                return Vector3.one;
            }
        }
        
        public override Quaternion BossRotation
        {
            get
            {
                if (IsReady || (CharacterManager.Instance.IsHeroDead && entityManager.Exists(bossEntity) && !isDead))
                {
                    return entityManager.GetComponentData<Rotation>(bossEntity).Value;
                }
                
                return Quaternion.identity;
            }
        }
        
        public override bool IsReady
        {
            get
            {
                // The hero's death turns this false even while the boss is alive, which sends
                // Update down its hero-dead branch.
                return initialized && !CharacterManager.Instance.IsHeroDead && entityManager.Exists(bossEntity);
            }
        }

        public override void SetUp()
        {
            base.SetUp();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _collectorManager = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
        }

        protected override void Start()
        {
            base.Start();

            initialized = true;
        }

        protected override void Update()
        {
            if (!IsReady)
            {
                // While the hero is dead, only the bar's position is updated; death checks and the
                // health value pause.
                if (CharacterManager.Instance.IsHeroDead && entityManager.Exists(bossEntity) && !isDead)
                {
                    UpdateHealthBarPosition();
                    return;
                }

                // If the entity is destroyed after Start, the boss is marked dead and shut down at
                // once, since ShutDown destroys this GameObject.
                if (initialized && !entityManager.Exists(bossEntity))
                {
                    isDead = true;
                    ShutDown();
                }
                
                return;
            }
            
            if (!isDead)
            {
                CheckBossDie();
                CheckBossStatusEffectCombo();
                UpdateHealthBar();
            }
            else
            {
                ShutDown();
            }
        }
        
        protected override void ShutDown()
        {
            // keepAlive is cleared only while the entity still exists, before the base destroys
            // the bar and this object.
            if (initialized && entityManager.Exists(bossEntity))
            {
                UnitMoveComponent aMoveComponent = entityManager.GetComponentData<UnitMoveComponent>(bossEntity); ;
                aMoveComponent.keepAlive = false;
                
                entityManager.SetComponentData<UnitMoveComponent>(bossEntity, aMoveComponent);
            }

            base.ShutDown();
        }

        protected override void HandleOnVictory()
        {
            isDead = true;
        }

        protected override void OnStateEnter(StateID stateID)
        {
            _currentStateID = stateID;
            
            switch (stateID)
            {
                //InGame
                case StateID.Default:
                    sliderProgressBar.gameObject.SetActive(true);
                    break;
                //BossDead
                case StateID.BossDefeat:
                    sliderProgressBar.gameObject.SetActive(false);
                    break;
            }
        }

        protected override void UpdateHealthBar()
        {
            if (_currentStateID != StateID.Default)
                return;
                
            sliderProgressBar.SetValueWithoutNotify(HealthProgress);

            UpdateHealthBarPosition();
        }

        private void UpdateHealthBarPosition()
        {
            // The offset is added in world space before projecting. The cached camera is used, and
            // a null camera skips the move.
            Vector3 aPosition = BossPosition + offsetHealthBarPosition;
            
            if (camera != null )
            {
                sliderProgressBar.transform.position = camera.WorldToScreenPoint(aPosition);
            }
        }

        private void CheckBossDie()
        {
            UnitMoveComponent aUnitMoveComponent = entityManager.GetComponentData<UnitMoveComponent>(bossEntity);
            // Reports FinalBossDead with value 1 and raises the FinalBossDie game event. Because
            // isDead then routes every later Update to ShutDown or the early return, this fires
            // only once.
            if (aUnitMoveComponent.die || !entityManager.Exists(BossEntity))
            {
                isDead = true;
                
                _collectorManager.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.FinalBossDead,
                    value = 1
                });
                
                MMGameEvent.Trigger("FinalBossDie");
            }
        }

        private void CheckBossStatusEffectCombo()
        {
			if (!_collectorManager.HasUncompletedCondition(CollectorEventType.FinalBossStatusEffectCombo)
			 || isDead || !entityManager.Exists(bossEntity))
				return;

			DynamicBuffer<StatusEffectComponent> mBossStatusEffectBuffer = entityManager.GetBuffer<StatusEffectComponent>(bossEntity, true);
            // Bitmask: bit 0 is Paralysis, bit 1 is Poison and bit 2 is any of the five other
            // listed effects; 7 means all three groups are present. Example: Poison, Wet and
            // Paralysis give 2|4|1 = 7, while Paralysis with Poison alone gives 3 and reports
            // nothing.
            int aCombo = 0;
            
            foreach (var aStatusEffectComponent in mBossStatusEffectBuffer)
            {
                switch (aStatusEffectComponent.statusID)
                {
                    case StatusEffectID.Paralysis:
                        aCombo |= 1 << 0;
                        break;
                    case StatusEffectID.Poison:
                        aCombo |= 1 << 1;
                        break;
                    case StatusEffectID.Wet:
                    case StatusEffectID.StackUp:
                    case StatusEffectID.StackDoubleUp:
                    case StatusEffectID.BounceBomb:
                    case StatusEffectID.Hemorrhagic:
                        aCombo |= 1 << 2;
                        break;
                }

                if (aCombo == 7)
                {
                    break;
                }   
            }

            if (aCombo == 7)
            {
				// Runs on every ready frame, so the event is sent again on each frame the combo
				// holds while the provider still reports the condition as uncompleted.
				_collectorManager.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.FinalBossStatusEffectCombo,
                    value = 1
                });
            }
        }
    }
}
