/*
 * Reveals a meta currency container the first time the currency count goes above zero while it is
 * hidden. The container below slides from posYStartEnd.x to posYStartEnd.y, and the meta container
 * is activated and faded in part way through. Starting a run resets everything to hidden. The two
 * event subscriptions made in Start are removed in OnDestroy.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISubContainer : MonoBehaviour
    {
        [SerializeField] RectTransform metaContainerRectTransform;
        [SerializeField] CanvasGroup metaContainerCanvasGroup;

        [SerializeField] RectTransform containerRectTransform;

        [Tooltip("position y at the start and end of the objects below meta container")]
        [SerializeField] Vector2 posYStartEnd;

        [Header("Tween")]
        [SerializeField] float _duration;
        [SerializeField] Ease _ease;

        CharacterManager managerInstance;

        /// <summary>
        /// Active state of the meta container's object, used as the shown or hidden state.
        /// </summary>
        bool isMetaContainerActive => metaContainerRectTransform.gameObject.activeSelf;

        void Start()
        {
            managerInstance = CharacterManager.Instance;
            managerInstance.eventCharacterMetaCurrencyUpdated += UpdateUIMetaCurrency;

            TAGameManager.Instance.OnRunStart += Hide;
        }

        void OnDestroy()
        {
            if (managerInstance != null)
            {
                managerInstance.eventCharacterMetaCurrencyUpdated -= UpdateUIMetaCurrency;
            }

            if (TAGameManager.Instance != null)
            {
                TAGameManager.Instance.OnRunStart -= Hide;
            }
        }

        void UpdateUIMetaCurrency(int countMetaCurrency)
        {
            // Further updates while it is shown do nothing.
            if (!isMetaContainerActive && countMetaCurrency > 0)
            {
                AnimationShow();
            }
        }

        /// <summary>
        /// The meta container appears once 30% of the slide has elapsed: with _duration 1, it
        /// activates at 0.3 s and fades in over the remaining 0.7 s, so both finish together.
        /// </summary>
        void AnimationShow()
        {
            float timeline = _duration * 0.3f;
            bool isHalfwayPassed = false;

            containerRectTransform.anchoredPosition = new Vector2(containerRectTransform.anchoredPosition.x, posYStartEnd.x);

            DG.Tweening.Core.TweenerCore<Vector2, Vector2, DG.Tweening.Plugins.Options.VectorOptions> tween = containerRectTransform.DOAnchorPosY(posYStartEnd.y, _duration).SetEase(_ease);

            tween.OnUpdate(() =>
            {
                if (tween.position >= timeline && !isHalfwayPassed)
                {
                    Debug.Log("Half way passed");
                    isHalfwayPassed = true;
                    metaContainerRectTransform.gameObject.SetActive(true);
                    metaContainerCanvasGroup.DOFade(1f, _duration - timeline).SetEase(_ease);
                }
            });
        }

        /// <summary>
        /// Puts back the start position, zero alpha and inactive state, so the next positive
        /// currency update plays the reveal again.
        /// </summary>
        void Hide()
        {
            containerRectTransform.anchoredPosition = new Vector2(containerRectTransform.anchoredPosition.x, posYStartEnd.x);
            
            metaContainerCanvasGroup.alpha = 0f;
            metaContainerRectTransform.gameObject.SetActive(false);
        }
    }
}
