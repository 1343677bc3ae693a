/*
 * Rate-limits life steal and restores health when a steal is allowed. Each attempt must come at
 * least lifeStealMinimumTimeDistance after the previous accepted one. Accepted attempts are also
 * capped at maxLifeStealsPerSecond within a sliding one-second window tracked by _timestamps. A
 * successful restore plays a throttled sound and reports a random contributing item's instance ID.
 * Both limits are reset on level load.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;

namespace NORDEVEX 
{
    public class LifeStealTracker : MonoBehaviour
    {
        [SerializeField]
        private int maxLifeStealsPerSecond = 10;
        
        [SerializeField]
        private float lifeStealPerHit = 1f;

        [SerializeField]
        private float lifeStealMinimumTimeDistance = 0.1f;
        
        /// <summary>
        /// Times of accepted attempts within roughly the last second, used for the per-second cap.
        /// </summary>
        private List<float> _timestamps = new();

        private ILevelSpawner _levelSpawner;
        private ICharacterActor _characterActor;
        private ISoundPlayer _soundPlayer;

        private float _lastTime;

        void Awake()
        {
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _levelSpawner.eventLoadLevel += Reset;
        }
        
        void Reset()
        {
            _lastTime = 0;
            _timestamps.Clear();
        }

        public bool TryLifeSteal(NativeParallelHashSet<LifeStealData> lifeStealData, out int instancedItemID)
        {
            var t = Time.time;

            // Attempts that come too soon are rejected before the window is examined.
            if (t < _lastTime + lifeStealMinimumTimeDistance)
            {
                instancedItemID = -1;
                return false;
            }

            float timeBound = t - 1; //1 second ago

            // Drops timestamps older than one second. For example, at t = 5.0 the entries 3.9, 4.2
            // and 4.95 become 4.2 and 4.95.
            for (int i = _timestamps.Count - 1; i >= 0; i--)
            {
                if (_timestamps[i] < timeBound) _timestamps.RemoveAt(i);
            }

            if (_timestamps.Count < maxLifeStealsPerSecond)
            {
                // The attempt consumes a slot before the restore is tried, so a restore that
                // returns false still counts toward the limits.
                _lastTime = t;
                _timestamps.Add(_lastTime);

                if (_characterActor.RestoreHealthpoint(1f, false, true, HealthRestorationSource.LifeSteal, false))
                {
                    _soundPlayer.PlayThrottledSFXSound(GameSoundID.Life_Steal);

                    instancedItemID = -1;
                    // Picks one entry of the set uniformly by walking it to the chosen index. An
                    // empty set leaves the ID at -1.
                    int idx = Random.Range(0, lifeStealData.Count());
                    int index = 0;
                    foreach (var item in lifeStealData)
                    {
                        if (index == idx)
                        {
                            instancedItemID = item.instanceID;
                            break;
                        }

                        index++;
                    }

                    return true;
                }
            }
            
            instancedItemID = -1;
            return false;
        }
    }
}
