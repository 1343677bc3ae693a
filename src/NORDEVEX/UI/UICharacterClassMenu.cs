/*
 * Builds a list of buttons for the aspects of one character archetype and reports highlight and
 * selection through two events. Slots the lock provider reports as locked show "???" and cannot be
 * clicked. A click plays a tap sound and blocks further clicks and highlights until the next
 * UpdateData. It then plays the button's scale feedback over timeDelayDoAction and raises
 * OnCharacterSelected after that same delay. A sibling UICharacterClassMenuMovent handles axis
 * navigation, sharing CanMove and ButtonList with this class and being told of pointer highlights.
 * On enable the first button is highlighted, and navigation and hover sounds unlock after
 * timeDelayMove seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using VContainer;
using MoreMountains.Feedbacks;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using DuloGames.UI;
using BackendService;

namespace NORDEVEX.UI
{
    public class UICharacterClassMenu : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI txtArchetypeName;
        [SerializeField]
        private Transform contentContainer;
        [SerializeField]
        private UberButton buttonPrefab;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private float timeDelayDoAction;
        [SerializeField]
        private float timeDelayMove = .2f;

        [Header("Tween")]
        [SerializeField]
        private float tweenHideDuration = .2f;
        [SerializeField]
        private Ease tweenHideEase = Ease.OutQuad;

        public event Action<CharacterData> OnCharacterSelected;

        public event Action<CharacterData> OnCharacterHighlighted;
        /// <summary>
        /// Filled in aspect order by UpdateData; the movement component indexes it and also looks
        /// buttons up by child index of the container, so both orders are expected to match.
        /// </summary>
        private List<UberButton> buttonList = new();

        private bool canMove;
        private bool canPlaySoundHover;

        public bool CanMove => canMove;

        private UICharacterClassMenuMovent menuMovent;
        private ISoundPlayer _soundPlayer;
        private IGameStateProvider _stateProvider;
        /// <summary>
        /// Set by the first click and cleared only by UpdateData, so one selection per rebuild; it
        /// also freezes highlight handling while the selection animation runs.
        /// </summary>
        private bool lockSelect = false;
        public List<UberButton> ButtonList => buttonList;

        private void Start()
        {
            menuMovent = GetComponent<UICharacterClassMenuMovent>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _stateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        }
        /// <summary>
        /// isArchetypeUnlocked affects only the title text; each button's label and interactability
        /// come from lockStatusProvider per slot.
        /// </summary>
        public void UpdateData(CharacterArchetypeData archetypeData, ICharacterLockStatusProvider lockStatusProvider, bool isArchetypeUnlocked)
        {
            lockSelect = false;
            // The key is built from the ID's string form; an ID named Mage would give
            // Character_Mage_Name.
            var archetypeName = $"Character_{archetypeData.archetypeID}_Name";
            txtArchetypeName.text = isArchetypeUnlocked ? TranslationUtil.GetTermTranslationSafe(archetypeName) : "???";

            contentContainer.ClearChildren();
            buttonList.Clear();
            foreach (CharacterData cls in archetypeData.aspects)
            {
                var nameClass = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterClass(cls.characterID.ToString()));
                var btn = Instantiate(buttonPrefab, contentContainer);
                btn.Text.text = lockStatusProvider.IsSlotUnlocked(cls) ? nameClass : "???";
                btn.IsInteractable = lockStatusProvider.IsSlotUnlocked(cls);
                buttonList.Add(btn);
                // foreach gives each iteration its own cls and btn, so every listener reports its
                // own aspect and button.
                btn.Button.onClick.AddListener(() =>
                {
                    if (lockSelect) return;
                    lockSelect = true;
                    PlaySoundClick();
                    _HandleCharacterClassSelected(cls, btn);
                });
                // Keeps the movement component's selection and currentID in step when a highlight
                // comes from outside the axis navigation.
                btn.OnHighlight += () =>
                {
                    if (lockSelect) return;
                    _HandleCharacterClassHighlighted(cls);
                    menuMovent.SetButtonSelected(btn);
                };
            }
        }

        private void OnEnable()
        {
            if (buttonList.Count > 0)
            {
                // canPlaySoundHover is still false here (OnDisable cleared it), so this initial
                // highlight is silent even though selection plays the hover sound.
                buttonList[0].EmitOnHighlight();
                menuMovent.CurrentID = 0;
                StartCoroutine(DelayMove());
            }
        }

        /// <summary>
        /// Navigation and hover sounds stay off for timeDelayMove seconds after enabling, so input
        /// held while the menu opens is not acted on at once.
        /// </summary>
        IEnumerator DelayMove()
        {
            yield return new WaitForSeconds(timeDelayMove);
            canMove = true;
            canPlaySoundHover = true;
        }

        private void OnDisable()
        {
            canPlaySoundHover = false;
        }

        private void _HandleCharacterClassHighlighted(CharacterData cls)
        {
            OnCharacterHighlighted?.Invoke(cls);
        }

        /// <summary>
        /// The scale feedback's duration is overwritten with timeDelayDoAction after
        /// Initialization. That way the animation ends exactly when the delayed callback below
        /// fires. This requires a child MMFeedbacks holding a feedback labelled "Scale" of type
        /// MMFeedbackScale.
        /// </summary>
        private void _HandleCharacterClassSelected(CharacterData cls, UberButton btn)
        {
            Debug.Log("Class selected " + cls);
            var feedback = btn.GetComponentInChildren<MMFeedbacks>();
            feedback.Initialization();
            var scale = feedback.Feedbacks.Find(fb => fb.Label == "Scale");
            ((MMFeedbackScale)scale).AnimateScaleDuration = timeDelayDoAction;
            feedback.PlayFeedbacks();

            DOTween.Sequence().AppendInterval(timeDelayDoAction).AppendCallback(() =>
            {
                OnCharacterSelected?.Invoke(cls);
                // When the starting select option is disabled, selecting a class also marks the
                // cursor manager's character as initialized.
                if (!_stateProvider.GameConfig.useStartingSelectOption)
                {
                    var cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
                    if (cursorManager != null)
                        cursorManager.IsCharacterInitialized = true;
                }
            });
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Fades the menu out and deactivates it. When isCallbackCallBefore is true, callback runs
        /// once as soon as the tween position reaches timeLine seconds (so 0 fires on the first
        /// update); otherwise it runs after deactivation. Alpha goes back to 1 once the menu is
        /// inactive, so it shows again when next activated.
        /// </summary>
        public void HideAnimated(Action callback, bool isCallbackCallBefore = false, float timeLine = 0f)
        {
            // Navigation stops as soon as hiding starts; only the DelayMove started by the next
            // OnEnable turns it back on.
            canMove = false;
            bool isCall = false;
            var teewn = canvasGroup.DOFade(0f, tweenHideDuration).SetEase(tweenHideEase);
            if (isCallbackCallBefore)
            {
                teewn.OnUpdate(
                () =>
                {
                    if (teewn.position >= timeLine && !isCall)
                    {
                        callback?.Invoke();
                        isCall = true;
                    }

                }).OnComplete(
                () =>
                {
                    gameObject.SetActive(false);
                    canvasGroup.alpha = 1f;
                });
            }
            else 
            {
                teewn.OnComplete(
                () =>
                {
                    gameObject.SetActive(false);
                    canvasGroup.alpha = 1f;
                    callback?.Invoke();
                });
            }
        }

        private void PlaySoundClick()
        {
            _soundPlayer.PlayUISound(GameSoundID.UI_Tap);
        }

        /// <summary>
        /// Public so the movement component can call it on every selection change; it stays silent
        /// while canPlaySoundHover is false.
        /// </summary>
        public void PlaySoundHover()
        {
            if(canPlaySoundHover)
                _soundPlayer.PlayUISound(GameSoundID.UI_Hover);
        }
    }
}
