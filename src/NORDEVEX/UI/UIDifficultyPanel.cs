/*
 * Shows a row of difficulty buttons for one character, binds each to its DifficultyModifierData,
 * and moves them between three vertical offsets: hover, normal and selected. UpdateData rebinds
 * the buttons, limits the unlocked range with the highest maxDifficulty from DataManager, and
 * hides the row at alpha 0. DelayShowDifficulties then waits one frame, highlights a starting
 * button and slides the rest into place. Highlights from the buttons and from
 * UIDifficultyPanelController both go through SetHighlight, which moves the buttons, refreshes the
 * info panel and raises the selection events. A click runs HandleCharacterDifficultySelected,
 * which locks hovering, lowers the other buttons in a stagger and fades the panel out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIDifficultyPanel : MonoBehaviour
    {
        /// <summary>
        /// An event raised when the player highlights or clicks an available difficulty button
        /// </summary>
        public event System.Action OnCharacterDifficultySelected;

        /// <summary>
        /// An event raised when the player confirms a difficulty selection
        /// </summary>
        public event System.Action OnStartingSelectionController;
        
        [SerializeField] private TextMeshProUGUI txtArchetypeName;
        [SerializeField] private CanvasGroup canvasGroup;
        /// <summary>
        /// The controller indexes this list by (int)difficultyID, so element i is expected to hold
        /// the button for difficulty i. DifficultyButton is a value type (it is used as a
        /// Nullable), so its copies share the same button reference.
        /// </summary>
        [SerializeField] private List<DifficultyButton> _listButtons;
        [SerializeField] private UIDifficultyPanelController _controller;
        
        [Header("Tween")]
        [SerializeField] private float tweenDuration = 0.2f;
        [SerializeField] private Ease tweenEase = Ease.InOutCubic;
        
        /// <summary>
        /// tweenAnimationDuration and tweenAnimationEase drive the entry slide in
        /// HandleShowDifficulties; the duration also times the fade in HideAnimated, which uses
        /// tweenEase. tweenDuration and tweenEase drive hover moves and the staggered drop after a
        /// click.
        /// </summary>
        [Header("Tween")]
        [SerializeField] private float tweenAnimationDuration = 0.3f;
        [SerializeField] private Ease tweenAnimationEase = Ease.InOutCubic;

        [Header("Animation Button")]
        [SerializeField] private float yPosHover = 15f;
        [SerializeField] private float yPosNormal = -40f;
        [SerializeField] private float yPosSelected = -80f;
        
        [Header("Infor panel")]
        [SerializeField] private UIDifficultyInfoPanel _infoPanel;


        /// <summary>
        /// True from UpdateData until the next SetHighlight. While it is set, a highlight snaps the
        /// chosen button instead of tweening it, leaves the other buttons where they are, and
        /// SetStartHoverButton may record a start button.
        /// </summary>
        private bool isUpdateData;
        
        /// <summary>
        /// Stays the default struct, with a null button, until the first highlight;
        /// DelayShowDifficulties relies on that to pick the first button.
        /// </summary>
        private DifficultyButton currentDifficultyButton;

        private bool isAnimationSetup = true;

        public List<DifficultyButton> ListButtons
        {
            get
            {
                // An unassigned list yields a new empty list, so callers can iterate or read Count
                // safely; anything added to that list is not kept.
                if (_listButtons == null)
                {
                    return new List<DifficultyButton>();
                }

                return _listButtons;
            }
        }
        
        public DifficultyButton CurrentDifficultyButton => currentDifficultyButton;

        /// <summary>
        /// Null means no start button; it is set from _currentDiff in UpdateData or by
        /// SetStartHoverButton, and cleared in OnDisable.
        /// </summary>
        private DifficultyButton? startHoverDifficultyButton = null;

        private NORDEVEX.ISoundPlayer _soundPlayer;
        private void Start()
        {
            // SetHighlight and HandleCharacterDifficultySelected play sounds through this, so they
            // need Start to have run first.
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _infoPanel.Hide(false);
        }

        public void UpdateData(CharacterArchetypeData archetype, List<DifficultyModifierData> difficulties, CharacterData characterData, DifficultyModifierData _currentDiff, Color colorClass)
        {
            // Update Class/Archetype Name
            string diffNameKey = $"Character_{characterData.characterID}_Name";
            txtArchetypeName.text = TranslationUtil.GetTermTranslationSafe(diffNameKey);
            
            // Update Color
            txtArchetypeName.color = colorClass;

            // The maximum is taken over all DifficultyCharacterData entries and then capped at the
            // last button index. For example, entries with 2 and 5 and four buttons give 5, capped
            // to 3.
            var diffData = DataManager.Instance.DifficultyCharacterDatas;
            var maxDiff = GetMaxDiffArchetype(diffData);
            if (maxDiff > _listButtons.Count - 1)
            {
                maxDiff = _listButtons.Count - 1;
            }
            _controller.MaxDiff = maxDiff;
            // With no buttons or no difficulties nothing is rebound and no show coroutine starts,
            // though the controller's MaxDiff has already been updated.
            if(_listButtons != null && _listButtons.Count > 0 && difficulties != null && difficulties.Count > 0)
            {
                isUpdateData = true;
                isAnimationSetup = true;
                // The row stays invisible for the frame in which buttons are reset to yPosSelected
                // and the start highlight is chosen.
                canvasGroup.alpha = 0;
                foreach (DifficultyModifierData difficulty in difficulties)
                {
                    // Skip difficulties that have no matching button in the list
                    int index = _listButtons.FindIndex(btn => btn.difficultyID == difficulty.difficultyID);
                    if (index == -1)
                    {
                        continue;
                    }
                    else
                    {
                        DifficultyUberButton diffBtn = _listButtons[index].button;
                        ((TMP_Text)diffBtn.Text).text = difficulty.NameUI;
                        diffBtn.DifficultyModifierData = difficulty;
                        diffBtn.IsHover = false;
                        // Each button stays hover-locked until HandleShowDifficulties' sequence
                        // completes. Meanwhile LockControl reports true, so the controller ignores
                        // axis input.
                        diffBtn.IsLockHover = true;
                        diffBtn.ResetPos(yPosSelected);
                        // Only difficulties up to the capped maximum are interactable; with
                        // maxDiff 2, IDs 0 to 2 can be chosen.
                        if ((int)_listButtons[index].difficultyID <= maxDiff)
                        {
                            diffBtn.IsInteractable = true;
                        }
                        else
                        {
                            diffBtn.IsInteractable = false;
                        }
                        diffBtn.SetLockIcon();
                        // These subscriptions are removed in OnDisable.
                        diffBtn.OnHighlight += SetHighlight;
                        diffBtn.OnStartHighlight += SetStartHoverButton;
                        // Listeners are cleared first so a repeated UpdateData leaves one click
                        // listener per button. Both diffBtn and difficulty are declared per
                        // iteration, so each lambda keeps its own pair.
                        diffBtn.Button.onClick.RemoveAllListeners();
                        diffBtn.Button.onClick.AddListener(() =>
                        {
                            HandleCharacterDifficultySelected(diffBtn, difficulty);
                        });
                    }
                }

                if (_currentDiff != null)
                {
                    // A match on difficultyID picks the start button; when no button matches, the
                    // value stays null and DelayShowDifficulties falls back.
                    int startIndex = ListButtons.FindIndex(x => x.difficultyID == _currentDiff.difficultyID);
                    startHoverDifficultyButton = startIndex >= 0 ? ListButtons[startIndex] : (DifficultyButton?)null;
                }
                
                StartCoroutine(DelayShowDifficulties());
            }
        }

        /// <summary>
        /// After one frame, the button to highlight is chosen in this order: the recorded start
        /// button, then the first button if nothing has been highlighted yet, then the last
        /// highlighted one. Only that button is unlocked before it emits its highlight; the rest
        /// stay locked until the show sequence ends.
        /// </summary>
        private IEnumerator DelayShowDifficulties()
        {
            yield return null;
            if (startHoverDifficultyButton is not null)
            {
                startHoverDifficultyButton.Value.button.IsLockHover = false;
                startHoverDifficultyButton.Value.button.EmitOnHighlight();
            }
            else if (currentDifficultyButton.button == null)
            {
                _listButtons[0].button.IsLockHover = false;
                _listButtons[0].button.EmitOnHighlight();
            }
            else
            {
                currentDifficultyButton.button.IsLockHover = false;
                currentDifficultyButton.button.EmitOnHighlight();
            }
            canvasGroup.alpha = 1;
            HandleShowDifficulties(_listButtons);
        }

        /// <summary>
        /// Returns the largest maxDifficulty as an int, or 0 for an empty list.
        /// </summary>
        public int GetMaxDiffArchetype(List<DifficultyCharacterData> difficulties)
        {
            var maxDiff = 0;
            foreach (var difficulty in difficulties)
            {
                if ((int)difficulty.maxDifficulty > maxDiff)
                {
                    maxDiff = (int)difficulty.maxDifficulty;
                }
            }

            return maxDiff;
        }
        
        /// <summary>
        /// Every button except the current one starts sliding to yPosNormal at time 0. The sequence
        /// then waits tweenAnimationDuration before unlocking hover and enabling controller input.
        /// With 0.3, input resumes after 0.3 seconds.
        /// </summary>
        private void HandleShowDifficulties(List<DifficultyButton> difficultyButtons)
        {
            var sequence = DOTween.Sequence();
            foreach (DifficultyButton difficultyButton in difficultyButtons)
            {
                if (difficultyButton.difficultyID != currentDifficultyButton.difficultyID)
                {
                    sequence.InsertCallback(0, () =>
                    {
                        difficultyButton.button.TransitionAnimation(yPosNormal, tweenAnimationDuration,
                            tweenAnimationEase);
                    });
                }
            }
            sequence.AppendInterval(tweenAnimationDuration);
            sequence.OnComplete(() =>
            {
                OnLockHoverListButton(false);
                _controller.CanMove = true;
                isAnimationSetup = false;
            });
        }
        
        /// <summary>
        /// Deactivates at once, with no fade.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            _infoPanel.Hide(false);
        }
        
        /// <summary>
        /// Hides the difficulty panel with a fade animation
        /// </summary>
        /// <param name="callback">a callback invoked when the animation completes</param>
        public void HideAnimated(Action callback)
        {
            // An inactive panel returns here without invoking the callback.
            if (!gameObject.activeSelf) return;
            _infoPanel.Hide(true);
            canvasGroup.DOFade(0f, tweenAnimationDuration).SetEase(tweenEase).OnComplete(() =>
            {
                this.gameObject.SetActive(false);
                // Alpha is restored after deactivation so the panel is opaque the next time it is
                // enabled.
                canvasGroup.alpha = 1;
                callback?.Invoke();
            });
        }
        
        private void OnDisable()
        {
            // Stops controller input and removes the highlight handlers added in UpdateData.
            _controller.CanMove = false;
            if (_listButtons == null) return;
            foreach (DifficultyButton btn in _listButtons)
            {
                btn.button.OnHighlight -= SetHighlight;
                btn.button.OnStartHighlight -= SetStartHoverButton;
            }

            startHoverDifficultyButton = null;
        }
        
        /// <summary>
        /// Function that highlights the difficulty button when the player hovers at it
        /// </summary>
        /// <param name="button"> the difficulty button to be highlighted</param>
        public void SetHighlight(DifficultyUberButton button)
        {
            // Guards
            if (_listButtons == null)return;
            
            // For the matching button this plays the hover sound, sets IsHover, raises selection
            // events through the hover path, moves it, records it as current and refreshes the
            // info panel. The info panel is refreshed even when the button is not interactable.
            foreach (DifficultyButton btn in _listButtons)
            {
                if (btn.button == button)
                {
                    _soundPlayer.PlayUISound(GameSoundID._SYSTEM_UI_FRONTEND_HOVER);
                    btn.button.IsHover = true;
                    // IsHover is set on the line before because HandleCharacterDifficultySelected
                    // returns early for a button that is not hovered.
                    HandleCharacterDifficultySelected(btn.button, btn.button.DifficultyModifierData, false);
                    if (isUpdateData)
                    {
                        btn.button.ResetPos(yPosHover);
                    }
                    else
                    {
                        btn.button.TransitionAnimation(yPosHover, tweenDuration, tweenEase);
                    }
                    currentDifficultyButton = btn;
                    
                    _infoPanel.UpdateData(btn.button.DifficultyModifierData);
                }
                else
                {
                    // During the first highlight after UpdateData the other buttons are left
                    // alone, since HandleShowDifficulties slides them to yPosNormal itself.
                    if (isUpdateData) continue;
                    btn.button.IsHover = false;
                    btn.button.TransitionAnimation(yPosNormal, tweenDuration, tweenEase);
                }
            }

            // The flag is cleared only after the loop, so every button in this pass sees the same
            // mode.
            if (isUpdateData)
            {
                isUpdateData = false;
            }
        }

        public void OnLockHoverListButton(bool isLock)
        {
            if (_listButtons == null)return;
            foreach (DifficultyButton btn in _listButtons)
            {
                btn.button.IsLockHover = isLock;
            }
        }

        /// <summary>
        /// Raised with the difficulty whenever an interactable, hovered button is highlighted or
        /// clicked.
        /// </summary>
        public event System.Action<DifficultyModifierData> OnUpdateDiff;
        
        /// <summary>
        /// Function that applies the difficulty of a hovered or clicked difficulty button
        /// </summary>
        /// <param name="button">the difficulty button</param>
        /// <param name="difficulty">the difficulty of the button</param>
        /// <param name="isSelected">whether the button was clicked rather than only hovered, true by default</param>
        private void HandleCharacterDifficultySelected(DifficultyUberButton button, DifficultyModifierData difficulty, bool isSelected = true)
        {
            // GUARDS
            if (_listButtons == null)return;
            
            // A button that is not hovered, or not interactable, produces no events and no
            // selection.
            if (!button.IsHover)return;

            if (!button.IsInteractable)
            {
                return;
            }
            OnUpdateDiff?.Invoke(difficulty);
            OnCharacterDifficultySelected?.Invoke();

            // The hover path stops after raising the events; a click continues into the selection
            // sequence.
            if (!isSelected)
            {
                return;
            }
            _controller.CanMove = false;
            _infoPanel.Hide(true);
            OnLockHoverListButton(true);
            _soundPlayer.PlayUISound(GameSoundID._SYSTEM_UI_FRONTEND_SELECT);
            OnStartingSelectionController?.Invoke();
            var sequence = DOTween.Sequence();
            // Each other interactable button drops to yPosSelected with a sound, staggered 0.1
            // seconds apart: with three others, at 0.1, 0.2 and 0.3. The fade-out starts at 0.2
            // seconds whatever the count, so it overlaps the stagger.
            float timeDelay = 0.1f;
            foreach (DifficultyButton difficultyButton in _listButtons)
            {
                difficultyButton.button.IsLockHover = true;
                if (difficultyButton.button != button && difficultyButton.button.IsInteractable)
                {
                    sequence.InsertCallback(timeDelay, () =>
                    {
                        _soundPlayer.PlayUISound(GameSoundID._MODAL_SELECTS_DIFFICULTY);
                        difficultyButton.button.TransitionAnimation(yPosSelected, tweenDuration, tweenEase);
                    });
                    timeDelay += 0.1f;
                }
            }
            sequence.InsertCallback(0.2F, () => HideAnimated(null));
        }
        
        /// <summary>
        /// Records the start button only while isUpdateData is set and the button is interactable;
        /// any other call clears the record.
        /// </summary>
        public void SetStartHoverButton(DifficultyUberButton button)
        {
            if(_listButtons.Count <= 0) return;
            if (!isUpdateData || !button.IsInteractable)
            {
                startHoverDifficultyButton = null;
                return;
            }
            startHoverDifficultyButton = _listButtons.Find(x => x.button == button);
        }
    }
}
