/*
 * Coordinates a single stat tooltip for a list of stat entries. It tracks the selected entry,
 * delays showing the tooltip, fades entries to mark the selection, and raises events for a class
 * perk panel. ShowDes stores the stat and position and starts a delayed show; HideDes cancels that
 * and hides the tooltip; UpdateCurrentStat combines both when the selection moves by index. The
 * remaining flags and properties are only stored here, not acted on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UIDescriptionStatManager : MonoBehaviour
    {
        /// <summary>
        /// Returns the live list, so callers see later additions and clears.
        /// </summary>
        public List<StatValue> StatValues => _statValues;
        public float Duration => duration;
        
        [SerializeField] private UIDescriptionStat _descriptionStat;
        [SerializeField, Tooltip("How long of a delay to expect before showing the tooltip."), Range(0f, 10f)] private float m_Delay = 0.5f;
        /// <summary>
        /// Makes show and hide idempotent: repeated shows or repeated hides do nothing until the
        /// state flips.
        /// </summary>
        private bool _isTooltipShown;
        
        private float currentPosY;
        private StatValue currentStat;
        private int currentIndex;
        private bool isMoveStatPanel = false;
        private bool entered = false;
        private bool isRegionInforPerk = false;
        
        public bool Entered
        {
            get => entered;
            set => entered = value;
        }
        
        public int CurrentIndex
        {
            get => currentIndex;
            set => currentIndex = value;
        }
        public bool IsMoveStatPanel
        {
            get => isMoveStatPanel;
            set => isMoveStatPanel = value;
        }
        
        public bool IsRegionInforPerk
        {
            get => isRegionInforPerk;
            set => isRegionInforPerk = value;
        }
        
        [Header("Tween")]
        [SerializeField] private float duration = 0.2f;
        
        public event System.Action OnShowCharacterClassInforPerk;
        public event System.Action OnHideCharacterClassInforPerk;
        
        private List<StatValue> _statValues = new List<StatValue>();
        
        private void Start()
        {
            // The tooltip starts hidden whatever its state in the scene.
            _descriptionStat.Hide();
        }
        
        public void ShowDes(StatValue statValue, float posY)
        {
            currentPosY = posY;
            currentStat = statValue;
            if (m_Delay > 0f)
            {
                // Started by name so HideDes can stop it with StopCoroutine using the same name.
                StartCoroutine("DelayedShow");
                return;
            }

            InternalShowDescriptionStat();
        }

        public void HideDes()
        {
            // Cancels a pending delayed show even when nothing is visible yet.
            StopCoroutine("DelayedShow");
            if (_isTooltipShown)
            {
                _isTooltipShown = false;
                OnDescriptionStat(false);
            }
        }

        private void InternalShowDescriptionStat()
        {
            if (!_isTooltipShown)
            {
                _isTooltipShown = true;
                OnDescriptionStat(true);
            }
        }
        
        private void OnDescriptionStat(bool show)
        {
            if (show)
            {
                _descriptionStat.Show(currentStat, currentPosY);
            }
            else
            {
                _descriptionStat.Hide();
            }
        }

        private IEnumerator DelayedShow()
        {
            yield return new WaitForSeconds(m_Delay);
            InternalShowDescriptionStat();
        }

        public void AddStatValue(StatValue statValue)
        {
            _statValues.Add(statValue);
        }

        public void CleanStatValues()
        {
            _statValues.Clear();
        }

        public void UpdateCurrentStat(int nextIndex)
        {
            // Hiding first resets _isTooltipShown, so the delayed show below displays the new stat
            // instead of being skipped.
            HideDes();
            
            // An index outside the list fades every entry out, shows nothing and leaves
            // currentIndex unchanged.
            for (int i = 0; i < _statValues.Count; i++)
            {
                if (i == nextIndex)
                {
                    currentIndex = i;
                    
                    RectTransform childRectTransform = _statValues[i].GetComponent<RectTransform>();
                    // The tooltip is placed at the entry's anchored y, minus the tooltip's own
                    // offset.
                    ShowDes(_statValues[i], childRectTransform.anchoredPosition.y);
                    
                    _statValues[i].TweenFadeSelectable(1f);
                    SoundManager.Instance.PlayUISound(GameSoundID.UIDotXanh);
                }
                else
                {
                    _statValues[i].TweenFadeSelectable(0f);
                }
            }
        }

        /// <summary>
        /// Leaving the panel clears the move flag, hides the tooltip, raises the hide event and
        /// fades every entry out.
        /// </summary>
        public void OutStatPanel()
        {
            isMoveStatPanel = false;
            HideDes();
            EmitHideCharacterClassInforPerk();
            
            for (int i = 0; i < _statValues.Count; i++)
            {
                _statValues[i].TweenFadeSelectable(0f);
            }
        }

        public void EmitOnShowCharacterClassInforPerk()
        {
            OnShowCharacterClassInforPerk?.Invoke();
        }

        public void EmitHideCharacterClassInforPerk()
        {
            OnHideCharacterClassInforPerk?.Invoke();
        }
    }
}
