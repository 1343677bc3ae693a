/*
 * Abstract MonoBehaviour base that links one boss ECS entity to a UI Slider health bar and wraps
 * reads and writes of that entity's components. Start fetches the default world's EntityManager
 * and the main camera, subscribes to the spawn manager's victory event and the state machine's
 * state-enter event, and caches the boss's starting SeekTarget speed. Update refreshes the bar
 * only while the subclass reports IsReady. ShutDown removes both subscriptions and destroys the
 * bar's parent and this object. BossEntity and SliderProgressBar must be assigned before Start and
 * Update use them.
 */
using NORDEVEX.FSM;
using DG.Tweening;
using Sirenix.OdinInspector;
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX
{
    public abstract class BossControllerBase : MonoBehaviour
    {
        [SerializeField]
        protected BossData_SO bossData_SO;
        
        protected EnemyData bossData;
        /// <summary>
        /// Used by every helper below without an existence check.
        /// </summary>
        protected Entity bossEntity;

        protected EntityManager entityManager;

        protected Slider sliderProgressBar;

        protected Camera camera;

        [SerializeField]
        protected Vector3 offsetHealthBarPosition;

        protected AutoSpawnManager autoSpawnManager;
        
        /// <summary>
        /// Speed captured in Start. It stays 0 if the entity did not exist then, and SetBossSpeed
        /// never changes it.
        /// </summary>
        private float _bossSpeedOrigin;
        
        public EnemyData BossData
        {
            get => bossData;
            set => bossData = value;
        }

        public virtual BossData_SO BossDataSO => bossData_SO;
        
        public Entity BossEntity
        {
            get => bossEntity;
            set => bossEntity = value;
        }

        public Slider SliderProgressBar
        {
            get => sliderProgressBar;
            set => sliderProgressBar = value;
        }

        public EntityManager EntityManager => entityManager;
        public EnemyID BossID => bossData.enemyID;
        public string BossName => bossData.enemyName;

        public virtual void SetUp()
        {
        }
        
        protected virtual void Start()
        {
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

            camera = Camera.main;;
            

            autoSpawnManager = FindObjectOfType<AutoSpawnManager>();
            // FindObjectOfType may find nothing, in which case no victory handler is attached;
            // ShutDown repeats the same check before unsubscribing.
            if (autoSpawnManager)
            { 
                autoSpawnManager.eventVictory += HandleOnVictory;
            }

            // Unlike the victory event, this subscription is unconditional, and only ShutDown
            // removes it.
            GameStateMachine.Instance.onStateEnter += OnStateEnter;
            
            
            if (entityManager.Exists(bossEntity))
            {
                SeekTarget aSeekTargetComponent = entityManager.GetComponentData<SeekTarget>(bossEntity);
                _bossSpeedOrigin = aSeekTargetComponent.speed;
            }
        }

        protected virtual void Update()
        {
            if (!IsReady)
            {
                return;
            }
            
            UpdateHealthBar();
        }

        protected virtual void ShutDown()
        {
            if (autoSpawnManager)
            {
                autoSpawnManager.eventVictory -= HandleOnVictory;
            }
            GameStateMachine.Instance.onStateEnter -= OnStateEnter;
            
            // The slider's parent object is destroyed along with the slider, so the slider is
            // expected to live under a container dedicated to this boss.
            Destroy(sliderProgressBar.transform.parent.gameObject);
            Destroy(gameObject);
        }

        protected abstract void HandleOnVictory();

        protected abstract void OnStateEnter(StateID stateID);
        
        protected virtual void UpdateHealthBar()
        {
            // SetValueWithoutNotify keeps the slider's onValueChanged listeners from firing on
            // every frame's refresh.
            sliderProgressBar.SetValueWithoutNotify(HealthProgress);

            // The boss's world position is converted to screen pixels; this base version applies
            // no offsetHealthBarPosition.
            sliderProgressBar.transform.position = Camera.main.WorldToScreenPoint(BossPosition); 
        }

        /// <summary>
        /// 보스 체력 설정하기
        /// </summary>
        /// <param name="currentHealth">현재 체력</param>
        /// <param name="maxHealth">최대 체력</param>
        public virtual void SetBossHealth(float currentHealth, float maxHealth)
        {
            // GetComponentData returns a copy of the struct, so the edit only takes effect through
            // the SetComponentData call below. Both health fields are overwritten.
            UnitStatComponent aStatComponent = entityManager.GetComponentData<UnitStatComponent>(bossEntity);
            aStatComponent.health = currentHealth;
            aStatComponent.maxHealth = maxHealth;
            
            entityManager.SetComponentData<UnitStatComponent>(bossEntity, aStatComponent);        
        }

        /// <summary>
        /// 보스 속도 변경하기
        /// </summary>
        /// <param name="speed">속도</param>
        public virtual void SetBossSpeed(float speed)
        {
            SeekTarget aSeekTargetComponent = entityManager.GetComponentData<SeekTarget>(bossEntity);
            aSeekTargetComponent.speed = speed;
            
            entityManager.SetComponentData<SeekTarget>(bossEntity, aSeekTargetComponent);        
        }

        /// <summary>
        /// 원래 속도 가져오기
        /// </summary>
        public float GetBossSpeed()
        {
            // Returns the speed cached in Start, not the value last set with SetBossSpeed.
            return _bossSpeedOrigin;
        }

        /// <summary>
        /// 보스 회전 잠금
        /// </summary>
        public void LockBossRotation(bool isLock)
        {
            UnitMoveComponent aUnitMoveComponent = entityManager.GetComponentData<UnitMoveComponent>(bossEntity);
            // One flag drives both fields, so locking rotation also marks the boss stationary, and
            // unlocking frees both.
            aUnitMoveComponent.isStationary = isLock;
            aUnitMoveComponent.lockRotation = isLock;
            
            entityManager.SetComponentData<UnitMoveComponent>(bossEntity, aUnitMoveComponent);        
        }
        
        public abstract float HealthProgress { get; }

        public abstract Vector3 BossPosition { get; }
       
        public abstract Quaternion BossRotation { get; }

        public abstract bool IsReady { get; }
    }
}
