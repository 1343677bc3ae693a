/*
 * Builds a credits panel from a manifest, shows it, and then auto-scrolls it in a loop while it is
 * open. Awake resolves the game-state and sound services, subscribes to the UI-settings event,
 * hides the panel and builds the list once. OpenCreditPanel rebuilds the list and fades the panel
 * in. Show, HandleShow, the DelayAnimation coroutine and Update pass control through the
 * isScrolling flag: it stays true until the delay after showing ends, then Update starts a DOTween
 * sequence, and that sequence's completion starts the delay again. Hide and Show refuse to run
 * while the other's fade is in progress, and Hide kills the running scroll sequence.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;
using NORDEVEX.FSM;
using DG.Tweening;
using I2.Loc;
using TMPro;
using VContainer;

namespace NORDEVEX.UI
{
    public class UICredits : MonoBehaviour
    {
        /// <summary>
        /// Guards Initialization so the service lookups and the event subscription happen only
        /// once.
        /// </summary>
        private bool _initialized;

        [SerializeField] private GameObject _creditPanel;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private GameSoundID _soundIDButtonClick;
        [SerializeField] private RectTransform _containerMemberCredits;
        /// <summary>
        /// Minimum height given to each spacer inserted after a credits group.
        /// </summary>
        [SerializeField] private float heightSpace;
        [SerializeField] private CanvasGroup _canvasGroupMemberCredits;

        [Header("Manifest")]
        [SerializeField] private CreditsManifest _manifest;

        [Header("Prefabs")]
        [SerializeField] private TextMeshProUGUI nameTypeCreditsPrefab;
        [SerializeField] private UICreditsMembers creditsMembersPrefab;

        [Header("Animation Scroll")]
        [SerializeField] private float durationAnimation;
        [SerializeField] private Ease easeAnimation;
        [SerializeField] private float durationFadeAnimation;
        [SerializeField] private Ease easeFadeAnimation;
        [SerializeField] private float timeDelayAnimation;
        [SerializeField] private ScrollRect _scrollRect;

        private IGameStateProvider _gameStateProvider;
        private ISoundPlayer _soundPlayer;
        /// <summary>
        /// Set from the end of the show fade until a hide fade completes; Update only scrolls while
        /// it is set, and OpenCreditPanel ignores calls while it is set.
        /// </summary>
        private bool isShowPanel = false;
        /// <summary>
        /// While true, Update does not start a new scroll sequence; DelayAnimation clears it once
        /// timeDelayAnimation has passed.
        /// </summary>
        private bool isScrolling = false;

        [Header("Tween")]
        [SerializeField] private float tweenHideDuration = 0.2f;
        [SerializeField] private Ease tweenHideEase       = Ease.OutQuad;
        /// <summary>
        /// Each is set for the length of its fade; Show, Hide and Update all return early while
        /// either is set.
        /// </summary>
        private bool  _isShowing;
        private bool  _isHiding;
        /// <summary>
        /// The looping scroll sequence; ResetView kills it and sets it to null.
        /// </summary>
        private Sequence _sequence;

        private void Awake()
        {
            Initialization();
        }

        private void Initialization()
        {
            if (_initialized) return;
            _initialized = true;

            // Both services come from the shared container, so that container must be built before
            // this object's Awake runs.
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameStateProvider.OnUISetting += OnUISetting;

            // Hide returns at once if the panel is already inactive, so this only has an effect
            // when the panel starts active in the scene.
            Hide(false);
            CreatePanel();
        }

        private void OnDestroy()
        {
            _gameStateProvider.OnUISetting -= OnUISetting;
        }

        public void OnUISetting(bool isOn)
        {
            // Only the "on" signal is acted on: the panel fades out when the settings UI opens,
            // and nothing happens when it closes.
            if (isOn)
            {
                Hide(true);
            }
        }

        private void RefreshLayout()
        {
            // GetComponentsInChildren includes this object's own RectTransform and, by default,
            // only active objects; each one is rebuilt immediately instead of waiting for the next
            // layout pass.
            RectTransform[] containerRectTransforms = GetComponentsInChildren<RectTransform>();

            if (containerRectTransforms != null)
            {
                foreach (var rectTransform in containerRectTransforms)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                }
            }
        }

        public void JoinDiscord(MMFeedbacks mmFeedbacks)
        {
            // The URL comes from the game config held by the game-state provider; the click sound
            // and the optional feedbacks play afterwards.
            Application.OpenURL(_gameStateProvider.GameConfig.discordURL);

            _soundPlayer.PlayUISound(_soundIDButtonClick);

            if (mmFeedbacks != null)
            {
                mmFeedbacks.PlayFeedbacks();
            }
        }


        public void OpenCreditPanel(MMFeedbacks mmFeedbacks)
        {
            // Ignores clicks while the panel is open, so the list is never rebuilt under a visible
            // panel.
            if(isShowPanel) return;
            
            _soundPlayer.PlayUISound(_soundIDButtonClick);

            if (mmFeedbacks != null)
            {
                mmFeedbacks.PlayFeedbacks();
            }

            // Re-reads the manifest and the translated headings on every open.
            CreatePanel();
            Show(true);
        }

        public void OpenStoreNORDEVEX(MMFeedbacks mmFeedbacks)
        {
            Application.OpenURL(_gameStateProvider.GameConfig.otherGameURL);

            _soundPlayer.PlayUISound(_soundIDButtonClick);

            if (mmFeedbacks != null)
            {
                mmFeedbacks.PlayFeedbacks();
            }
        }

        public void Hide(bool useAnimation)
        {
            // There is nothing to hide if the panel is already inactive.
            if (!_creditPanel.activeSelf)
                return;

            // A hide requested during a show fade is dropped, not queued.
            if (_isHiding || _isShowing)
                return;

            // Stops the scroll loop and restores the member list's alpha, leaving the scroll
            // position as it is.
            ResetView(false);

            if (useAnimation)
            {
                _isHiding = true;

                // With animation, isShowPanel stays true until the fade completes, so Update's
                // _isHiding check is what keeps scrolling from restarting in the meantime.
                _canvasGroup.DOFade(0f, tweenHideDuration)
                    .SetEase(tweenHideEase)
                    .OnComplete(() =>
                    {
                        _isHiding = false;
                        isShowPanel = false;
                        _creditPanel.SetActive(false);
                    });
            }
            else
            {
                _canvasGroup.alpha = 0f;
                _creditPanel.SetActive(false);
            }
        }

        public void Show(bool useAnimation)
        {
            if (_creditPanel.activeSelf)
                return;

            if (_isShowing || _isHiding)
                return;

            // Restores the list after a possibly interrupted fade-out and puts the scrollbar back
            // at its start value before the panel becomes visible.
            _canvasGroupMemberCredits.alpha = 1f;
            _scrollRect.verticalScrollbar.value = 1;
            _creditPanel.SetActive(true);
            // Stops Update from starting the scroll until the delay started by HandleShow has run
            // out.
            isScrolling = true;
            // Also resets the container's own anchored position, separately from the scrollbar
            // value.
            SetTopView();

            if (useAnimation)
            {
                _isShowing = true;

                // HandleShow runs only after the fade finishes, so the auto-scroll delay counts
                // from full visibility.
                _canvasGroup.DOFade(1f, tweenHideDuration)
                    .SetEase(tweenHideEase)
                    .OnComplete(HandleShow);
            }
            else
            {
                _canvasGroup.alpha = 1f;
                HandleShow();
            }
        }

        private void SetTopView()
        {
            _containerMemberCredits.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Ends the show phase: clears _isShowing, marks the panel as shown and starts the delay
        /// before the first scroll.
        /// </summary>
        public void HandleShow()
        {
            _isShowing = false;
            isShowPanel = true;

            StartCoroutine(DelayAnimation());
        }

        IEnumerator DelayAnimation()
        {
            // Uses scaled time, so the delay pauses while Time.timeScale is 0.
            yield return new WaitForSeconds(timeDelayAnimation);

            // Clearing the flag lets the next Update start a scroll sequence.
            isScrolling = false;
        }

        public void CreatePanel()
        {
            // Destroy is deferred to the end of the frame, so the old entries still exist while
            // the new ones are added. Children whose LayoutElement ignores layout are kept;
            // everything else, including earlier spacers, is removed.
            foreach (Transform child in _containerMemberCredits)
            {
                if (child.gameObject.GetComponent<LayoutElement>() != null &&
                    child.gameObject.GetComponent<LayoutElement>().ignoreLayout)
                {
                    continue;
                }
                Destroy(child.gameObject);
            }

            // A null or empty manifest list leaves the container with only the kept children.
            if (_manifest.list != null && _manifest.list.Count > 0)
            {
                // Each manifest entry adds three siblings in order: a heading, a member block and
                // a spacer, so sibling order follows manifest order.
                foreach (var detailsTypeCredits in _manifest.list)
                {
                    CreateNameTypeCredits(detailsTypeCredits);
                    CreateCreditsMembers(detailsTypeCredits);
                    CreateSpace();
                }
            }
        }

        private void CreateNameTypeCredits(DetailsTypeCredits detailsTypeCredits)
        {
            TextMeshProUGUI nameTypeCreditsObject =
                Instantiate(nameTypeCreditsPrefab, _containerMemberCredits);

            // The heading's localization key is derived from the enum name of the credit type.
            string key = I2TermsUtility.GetKeyTypeCredits(detailsTypeCredits.typeCredits.ToString());
            string nameTypeCredits = key.GetTermTranslationSafe($"{detailsTypeCredits.typeCredits}");

            var localize = nameTypeCreditsObject.GetComponent<Localize>();
            // When the prefab has a Localize component, it is pointed at the same key; the text is
            // also set directly to the translation fetched here.
            if (localize)
            {
                localize.SetTerm(key);
            }

            nameTypeCreditsObject.text = nameTypeCredits;
        }

        private void CreateCreditsMembers(DetailsTypeCredits detailsTypeCredits)
        {
            UICreditsMembers creditsMembers = Instantiate(creditsMembersPrefab, _containerMemberCredits);

            // Translation credits take their names from a different list than every other credit
            // type.
            if (detailsTypeCredits.typeCredits == TypeCredits.Translation)
            {
                creditsMembers.CreateCreditsMember(detailsTypeCredits.listTranslation);
            }
            else
            {
                creditsMembers.CreateCreditsMember(detailsTypeCredits.nameMembers);
            }
        }

        /// <summary>
        /// Spacers have no ignoreLayout LayoutElement, so the next CreatePanel destroys them along
        /// with the other entries.
        /// </summary>
        public void CreateSpace()
        {
            // Create a new GameObject with a RectTransform component
            GameObject spacer = new GameObject("Spacer", typeof(RectTransform), typeof(CanvasRenderer))
            {
                layer = gameObject.layer
            }; // Set the layer of the space object to match the current GameObject

            // Set the parent of the space object to the container
            spacer.transform.SetParent(_containerMemberCredits);

            // Adjust the scale of the space object to match the scale of the parent
            spacer.transform.localScale = new Vector3(1f, 1f, 1f);

            // Set the local position of the space object to zero
            spacer.transform.localPosition = Vector3.zero;

            // Add a LayoutElement component to the space object
            LayoutElement layoutElement = spacer.AddComponent<LayoutElement>();

            // Set the minimum height of the layout element to the specified value
            layoutElement.minHeight = heightSpace;
        }

        private void Update()
        {
            if (!_initialized) return;
            // Update only drives the scroll loop, and it does nothing until the panel is
            // initialized, shown and not fading.
            if (!isShowPanel) return;
            if (_isShowing || _isHiding) return;

            if (isScrolling == false)
            {
                // Setting the flag first ensures only one sequence is started; only the
                // DelayAnimation started on completion clears it again.
                isScrolling = true;
                // Kills any leftover sequence and starts from the top of the list at full alpha.
                ResetView(true);

                //Animation Scroll
                _sequence = DOTween.Sequence();
                // Tweens the scrollbar from 1 to 0 over durationAnimation; the getter always
                // returns 1, so each pass begins at the start position.
                _sequence.Append(
                    DOTween.To(() => 1, (value) => { _scrollRect.verticalScrollbar.value = value; }, 0f,
                        durationAnimation).SetEase(easeAnimation));
                // Holds at the end of the list, fades the list out, jumps the scrollbar back to 1
                // while it is invisible, then fades it back in.
                _sequence.AppendInterval(timeDelayAnimation);
                _sequence.Append(_canvasGroupMemberCredits.DOFade(0f, durationFadeAnimation).SetEase(easeFadeAnimation));
                _sequence.AppendCallback(() => {_scrollRect.verticalScrollbar.value = 1; });
                _sequence.Append(
                    _canvasGroupMemberCredits.DOFade(1f, durationFadeAnimation).SetEase(easeFadeAnimation));
                // On completion the loop waits timeDelayAnimation again before Update restarts it.
                // With durationAnimation 10, timeDelayAnimation 2 and durationFadeAnimation 0.5,
                // one cycle lasts 10 + 2 + 0.5 + 0.5 + 2 = 15 seconds.
                _sequence.OnComplete(() => { StartCoroutine(DelayAnimation()); });
            }
        }

        /// <summary>
        /// Hide calls this with false to keep the scroll position, and Update calls it with true to
        /// rewind to 1. Both restore the list's alpha, which a killed fade may have left partly
        /// transparent.
        /// </summary>
        private void ResetView(bool updateScroll)
        {
            if (_sequence != null)
            {
                _sequence.Kill();
                _sequence = null;
            }

            if (updateScroll)
            {
                _scrollRect.verticalScrollbar.value = 1;
            }
            _canvasGroupMemberCredits.alpha = 1;
        }
    }
}
