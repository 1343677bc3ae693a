/*
 * Collects per-stage and per-run combat statistics and forwards milestone events to the
 * unlock/collector system. Awake resolves its services from the shared container, subscribes to
 * level-load and run-end events, and builds a per-item tag bitmask. Level load clears the DPS and
 * experience counters; run end clears the gold, kill and damage totals. Elapsed time only advances
 * in the core play state, so DamagePerSec ignores paused or popup time. Damage and kill tallies by
 * weapon type are classified through the cached masks. Listeners are notified through
 * eventDPSUpdated on every damage call, on each reset and at a fixed interval.
 */
using System.Collections.Generic;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using Unity.Collections;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class DPSTracker : MonoBehaviour, IStatisticTracker
    {
        [SerializeField]
        private InventoryItemManifest itemManifest;
        
        /// <summary>
        /// Run-scoped total, cleared only by ResetRun.
        /// </summary>
        public int GoldEarned => goldEarned;
        public float TotalDamageInARun => totalDamageInARun;
        public int KillCount => killCount;
        
        public event System.Action eventDPSUpdated;
        public event System.Action<int> eventEliteKilled;
        
        private ILevelSpawner _levelSpawner;
        private IGameStateProvider _gameStateProvider;
        private IUnlockStatusProvider _collectorManager;

        /// <summary>
        /// Seconds spent in the core play state since the last level load. DamagePerSec divides by
        /// this value.
        /// </summary>
        private double elapsedTime;
        private double totalDamage;
        private double stageExp;
        /// <summary>
        /// Experience actually gained by the character. ExpGainRatio compares it against stageExp,
        /// the experience offered by spawned enemies.
        /// </summary>
        private double characterExp;
        private int goldEarned;
        private int killCount;
        private int eliteKillCount;
        /// <summary>
        /// Run-scoped damage total, kept separately from totalDamage, which resets on every level
        /// load.
        /// </summary>
        private float totalDamageInARun;
        private float meleeDamage;
        private float rangedDamage;
        
        /// <summary>
        /// Seconds between periodic eventDPSUpdated notifications during play.
        /// </summary>
        [SerializeField]
        private float updateInterval = 0.25f;
        
        private float _updateTimer;
        
        /// <summary>
        /// Tag bit positions, not masks. Each is tested as 1 &lt;&lt; value against the item masks
        /// built in Init.
        /// </summary>
        [SerializeField]
        private int meleeTagMask =  3;
        
        [SerializeField]
        private int rangeTagMask = 1;
        
        /// <summary>
        /// This one is for counting kills for specific weapons.
        /// </summary>
        [SerializeField]
        private int throwingTagMask = 17;
        
        /// <summary>
        /// Maps an ItemID to the OR of 1 &lt;&lt; maskValue over its meta tags. Items without tags
        /// have no entry.
        /// </summary>
        private Dictionary<int, int> masks = new Dictionary<int, int>();

        private void Awake()
        {
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _collectorManager = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            
            // Level load resets stage statistics and run end resets run statistics. OnDestroy
            // removes both handlers.
            _levelSpawner.eventLoadLevel += Reset;
            _gameStateProvider.OnRunEnd += ResetRun;
            Init();
        }

        /// <summary>
        /// Adds to both the stage total and the run total, then notifies listeners immediately.
        /// </summary>
        public void AddDamage(float dmg)
        {
            totalDamage += dmg;
            totalDamageInARun += dmg;
            eventDPSUpdated?.Invoke();
        }

        private void OnDestroy()
        {
            _levelSpawner.eventLoadLevel -= Reset;
            _gameStateProvider.OnRunEnd -= ResetRun;
            masks.Clear();
        }

        /// <summary>
        /// Clears the stage-scoped counters used by DamagePerSec and ExpGainRatio, then notifies
        /// listeners so displays refresh to zero.
        /// </summary>
        void Reset()
        {
            elapsedTime = 0;
            totalDamage = 0;
            stageExp = 0;
            characterExp = 0;
            eventDPSUpdated?.Invoke();
        }

        void ResetRun()
        {
            goldEarned = 0;
            killCount = 0;
            eliteKillCount = 0;
            totalDamageInARun = 0;
            meleeDamage = 0;
            rangedDamage = 0;
        }

        private void Update()
        {
            //We need this to be blocked if we are in any Popup or skill selection
            if (GameStateMachine.Instance.IsState(StateID.Core_Play))
            {
                // The timer counts down and fires once it drops below zero, then restarts at
                // updateInterval. With the default 0.25 this gives about four updates per second.
                elapsedTime += Time.deltaTime;
                _updateTimer -= Time.deltaTime;
                if (_updateTimer < 0)
                {
                    _updateTimer = updateInterval;
                    eventDPSUpdated?.Invoke();
                }
            }
        }

        /// <summary>
        /// Average damage per second of play this stage. For example, 500 damage over 10 s returns
        /// 50. It returns 0 before any play time has elapsed.
        /// </summary>
        public float DamagePerSec
        {
            get
            {
                if (elapsedTime > 0)
                    return (float)(totalDamage / elapsedTime);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Share of the offered experience the character actually collected. For example, 30 gained
        /// out of 120 spawned returns 0.25. It returns 0 when nothing has spawned.
        /// </summary>
        public float ExpGainRatio
        {
            get
            {
                if (stageExp > 0)
                {
                    return (float)(characterExp / stageExp);
                }
                else
                {
                    return 0;
                }
            }
        }

        public void AddEnemySpawn(EnemyID enemyID, int exp)
        {
            stageExp += exp;
        }

        public void AddRawCharacterExperience(float exp)
        {
            characterExp += exp;
        }

        /// <summary>
        /// Every kill counts toward the general kill event. The stationary event is raised in
        /// addition when the kills happened while the character stood still.
        /// </summary>
        public void AddKillCount(int c, bool killWhileStationary)
        {
            killCount += c;
            _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.KillCount, value = c });

            if (killWhileStationary)
            {
                _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.KillCountWhileStationary, value = c });
            }
        }
        
        /// <summary>
        /// Elite kills also raise eventEliteKilled with the same count for item behaviours that
        /// react to elites.
        /// </summary>
        public void AddEliteKillCount(int c)
        {
            eliteKillCount += c;
            _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.EliteKillCount, value = c });
            eventEliteKilled?.Invoke(c);
        }

        public void AddKillCountWithStatusEffect(int c)
        {
            _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.KillWithStatusEffectCountEachWeapon, value = c });
        }

        /// <summary>
        /// Non-positive counts are ignored here, unlike AddKillCountWithStatusEffect, which
        /// forwards any value.
        /// </summary>
        public void AddKillWithStatusEffectCount(int c)
        {
            if (c <= 0) return;
            
            _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.KillWithStatusEffectCountEachWeapon, value = c });
        }

        public void AddStatusInflictCount(int c)
        {
            _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.StatusInflictCount, value = c });
        }

        public void AddSuccubusKillCount(int c)
        {
            _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.SuccubusKilledCount, value = c });
        }

        public void AddGoldEarned(int gold)
        {
            goldEarned += gold;
            _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.GoldEarned, value = gold });
        }

        /// <summary>
        /// Builds the item mask table once from the inventory manifest. For example, tags with
        /// maskValue 1 and 3 produce mask 0b1010, which is 10.
        /// </summary>
        private void Init()
        {
            foreach (var item in itemManifest.AllItems())
            {
                int mask = 0;
                List<ItemTag> tags = item.metaTags;
                // Items with no tags are skipped, so they never count as melee or ranged later.
                if (tags == null || tags.Count < 1) continue;

                foreach (var tag in tags)
                {
                    mask |= (1 << tag.maskValue);
                }
                masks[(int)item.ItemID] = mask;
            }
        }

        /// <summary>
        /// Sums this batch's damage per category from the item-keyed map and reports each positive
        /// total truncated to int. An item that carries both the melee and ranged bits counts
        /// toward both totals. Unknown item IDs are ignored.
        /// </summary>
        public void UpdateDamageByType(NativeParallelHashMap<int, float> damageMap)
        {
            float meleeDamage = 0;
            float rangedDamage = 0;
            
            foreach (var data in damageMap)
            {
                var itemID = data.Key;
                if(masks.ContainsKey(itemID))
                {
                    int mask = masks[itemID];
                    bool isMelee = (mask & (1 << meleeTagMask)) != 0;
                    bool isRange = (mask & (1 << rangeTagMask)) != 0;
                    
                    if (isMelee) meleeDamage += data.Value;
                    if (isRange) rangedDamage += data.Value;
                }
            }
            
            if (meleeDamage > 0)
                _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.MeleeDamageInRun,
                    value = (int)meleeDamage });
            
            if(rangedDamage > 0)
                _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.RangeDamageInRun,
                    value = (int)rangedDamage });
        }

        /// <summary>
        /// Each tuple pairs a weapon with its kill count. Nothing is done unless one of the two
        /// related collector conditions is still incomplete.
        /// </summary>
        public void UpdateWeaponKillCount(List<System.Tuple<ItemID, int>> killByItemIDList)
        {
            bool processHolyBible = _collectorManager.HasUncompletedCondition(CollectorEventType.HolyBibleKillCount);
            bool processRangeWeapon = _collectorManager.HasUncompletedCondition(CollectorEventType.SingleRangeWeaponKillCount);

            if (!processHolyBible && !processRangeWeapon) return;
            
            int maxRangeKillCount = 0;
            
            foreach (var weaponKillTuple in killByItemIDList)
            {
                var itemID = (int)weaponKillTuple.Item1;
                if (masks.ContainsKey(itemID))
                {
                    if (processRangeWeapon)
                    {
                        int mask = masks[itemID];
                        // A ranged weapon must carry the ranged bit and not the throwing bit.
                        bool isRange = (mask & (1 << rangeTagMask)) != 0 && (mask & (1 << throwingTagMask)) == 0;
                    
                        if (isRange)
                            maxRangeKillCount = Mathf.Max(maxRangeKillCount, weaponKillTuple.Item2);
                    }
                    
                    //Hard code for holy bible
                    if (processHolyBible)
                    {
                        if (itemID == 481)
                        {
                            _collectorManager.ProcessEvent(
                                new CollectorEvent { eventType = CollectorEventType.HolyBibleKillCount, value = weaponKillTuple.Item2 });
                        }
                    }
                }
            }
            
            if(processRangeWeapon && maxRangeKillCount > 0)
                _collectorManager.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.SingleRangeWeaponKillCount,
                    value = maxRangeKillCount });
        }
    }
}
