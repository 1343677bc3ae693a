/*
 * Shows completed-achievement popups one at a time. It queues ConditionData announced by
 * CollectorManager and hands it to a single UICompletedAchievement instance. Awake creates that
 * popup under the root transform and subscribes both to CollectorManager's announcement and to the
 * popup's OnCompletedShow. New data is shown at once if the popup is idle; otherwise it waits
 * until the popup reports it has finished and CompleteDisplay dequeues the next entry.
 */
using NORDEVEX.Collector;
using NORDEVEX.UI;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class CompletedAchievementManager : MonoBehaviour
    {
        private bool _initialized = false;
        [SerializeField] private UICompletedAchievement completedAchievementPrefab;
        [SerializeField] private Transform _rootTransform;
        private UICompletedAchievement _completedAchievement;
        /// <summary>
        /// Static, so pending entries are shared by every instance and outlive any single manager.
        /// </summary>
        private static Queue<ConditionData> displayQueue = new Queue<ConditionData>();

        private void Awake()
        {
            Initialization();
        }

        private void Initialization()
        {
            // Guards against creating a second popup and against subscribing to the events twice.
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            if (_completedAchievement == null)
            {
                _completedAchievement = Instantiate(completedAchievementPrefab, _rootTransform);
            }

            CollectorManager.Instance.OnShowCompletedAchievement += ShowCompletedAchievement;
            _completedAchievement.OnCompletedShow += CompleteDisplay;
        }

        private void ShowCompletedAchievement(ConditionData condData)
        {
            displayQueue.Enqueue(condData);
            // While a popup is showing, the new entry only waits in the queue until
            // CompleteDisplay picks it up.
            if(displayQueue.Count > 0 && !_completedAchievement.IsShowing)
            {
                DisplayNextInQueue();
            }
        }

        private void DisplayNextInQueue()
        {
            if(displayQueue.Count == 0)
            {
                return;
            }
            ConditionData condData = displayQueue.Dequeue();
            // If the popup object has been destroyed, the entry just dequeued and everything still
            // pending are dropped.
            if (_completedAchievement == null)
            {
                displayQueue.Clear();
                return;
            }
            _completedAchievement.Show(condData);
        }

        public void CompleteDisplay(ConditionData obj)
        {
            // Example: three achievements arrive during one popup. The first is shown and two are
            // queued, and each finished popup dequeues and shows one more until the queue is
            // empty.
            if(displayQueue.Count > 0)
            {
                DisplayNextInQueue();
            }
        }

        private void OnDestroy()
        {
            CollectorManager.Instance.OnShowCompletedAchievement -= ShowCompletedAchievement;
            if(_completedAchievement != null)
            {
                _completedAchievement.OnCompletedShow -= CompleteDisplay;

            }
        }

    }
}
