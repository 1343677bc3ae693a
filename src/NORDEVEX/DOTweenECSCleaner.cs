/*
 * Holds registered DOTween tweeners and sequences so they can all be killed when the game state
 * provider raises OnRunEnd. Each registration first kills and removes entries that have already
 * completed, so finished tweens do not pile up between runs.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class DOTweenECSCleaner : MonoBehaviour, IDOTweenECSCleaner
    {
        private List<Tweener> _listTweenClean = new List<Tweener>();
        private List<Sequence> _listSequence = new List<Sequence>();
        private IGameStateProvider _gameStateProvider;

        private void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            // Subscribed here and removed in OnDestroy.
            _gameStateProvider.OnRunEnd += Clean;
        }

        private void OnDestroy()
        {
            if (_gameStateProvider != null)
            {
                _gameStateProvider.OnRunEnd -= Clean;
            }

            _listTweenClean.Clear();
            _listSequence.Clear();
        }

        private void Clean()
        {
            for (int i = 0; i < _listTweenClean.Count; i++)
            {
                _listTweenClean[i].Kill();
            }

            _listTweenClean.Clear();
            for (int i = 0; i < _listSequence.Count; i++)
            {
                _listSequence[i].Kill();
            }

            _listSequence.Clear();
        }

        void IDOTweenECSCleaner.AddCleanDoTween(Tweener tweener)
        {
            // i-- after RemoveAt re-checks the element that shifted into slot i. Example: in [A
            // done, B], removing A gives i = -1, then 0, which checks B.
            for (int i = 0; i < _listTweenClean.Count; i++)
            {
                var tween = _listTweenClean[i];
                if (tween.IsComplete())
                {
                    tween.Kill();
                    _listTweenClean.RemoveAt(i);
                    i--;
                }
            }

            // No duplicate check; the same tweener can be added twice.
            _listTweenClean.Add(tweener);
        }

        void IDOTweenECSCleaner.AddCleanSequence(Sequence sequence)
        {
            for (int i = 0; i < _listSequence.Count; i++)
            {
                var tween = _listSequence[i];
                if (tween.IsComplete())
                {
                    tween.Kill();
                    _listSequence.RemoveAt(i);
                    i--;
                }
            }

            _listSequence.Add(sequence);
        }
    }
}
