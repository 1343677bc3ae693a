/*
 * Stat panel variant that slides and fades its container in and out. Enabling it in the Playing
 * state runs ShowAnimated; in any other state Hide sets alpha to zero and marks the panel hidden.
 * Disabling it runs HideAnimated. Both animations build one DOTween sequence kept in seq, kill the
 * previous one first, and ignore time scale. HideAnimated calls its callback once: part-way
 * through the fade, at completion, or at once if the panel is marked hidden.
 */
using System;
using NORDEVEX;
using NORDEVEX.FSM;
using DG.Tweening;
using UnityEngine;
using VContainer;

public class UIStatPanelV2 : UIStatPanel
{
    [Header("Animation")]
    [SerializeField] private bool useAnimation = true;
    [SerializeField] private float rectTransformXDefault;
    [SerializeField] private float rectTransformXOut;

    [SerializeField] private float tweenSlideDuration = 0.2f;
    [SerializeField] private Ease tweenSlideEase = Ease.OutQuad;
    [SerializeField] private RectTransform container;

    [Header("Tween")]
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private float tweenHideDuration = 0.3f;
    [SerializeField] private Ease tweenHideEase = Ease.OutQuad;
    [SerializeField] [Range(0, 1)] private float markTimeHidePanel = 0.7f;
    private Sequence seq;
    private bool isHide;
    public void ShowAnimated()
    {
        // Clears the hidden mark so a later HideAnimated animates instead of calling back at once.
        isHide = false;

        if (useAnimation)
        {
            KillSeq();

            seq = DOTween.Sequence();
            // Starts off-screen at zero alpha, then slides to the default X while fading in at the
            // same time.
            container.anchoredPosition = new Vector2(rectTransformXOut, container.anchoredPosition.y);
            _canvasGroup.alpha = 0;

            seq.Append(container.DOAnchorPosX(rectTransformXDefault, tweenSlideDuration).SetEase(tweenSlideEase).SetUpdate(true));
            seq.Join(_canvasGroup.DOFade(1, tweenHideDuration).SetEase(tweenHideEase));

            seq.SetUpdate(true);

        }
        else
        {
            // Without animation only the position is set; alpha stays as it was.
            container.anchoredPosition = new Vector2(rectTransformXDefault, container.anchoredPosition.y);
        }
    }

    public void HideAnimated(Action action = null)
    {
        if (isHide)
        {
            action?.Invoke();
            return;
        }
        
        if (useAnimation)
        {
            // The callback fires when the fade reaches markTimeHidePanel of the slide duration;
            // with the defaults, 0.2 × 0.7 = 0.14 s into the 0.3 s fade.
            float markTime = tweenSlideDuration * markTimeHidePanel;
            bool isMarkTime = false;

            // The panel snaps to its shown state so the fade always starts from full alpha; its
            // position is not tweened on hide.
            container.anchoredPosition = new Vector2(rectTransformXDefault, container.anchoredPosition.y);
            _canvasGroup.alpha = 1;

            KillSeq();

            seq = DOTween.Sequence();

            var tween = _canvasGroup.DOFade(0, tweenHideDuration).SetEase(tweenHideEase).SetUpdate(true);
            tween.OnUpdate(() =>
                {
                    if (tween.position >= markTime && !isMarkTime)
                    {
                        action?.Invoke();
                        isMarkTime = true;
                    }
                }
                ).OnComplete(() =>
                {
                    // If the update never crossed the mark, completion still delivers the
                    // callback, once.
                    if (!isMarkTime)
                    {
                        action?.Invoke();
                    }
                }
                )
            ;

            seq.Append(tween);
            seq.SetUpdate(true);
        }
        else
        {
            // Without animation the panel jumps off-screen, becomes transparent and calls back at
            // once.
            container.anchoredPosition = new Vector2(rectTransformXOut, container.anchoredPosition.y);
            _canvasGroup.alpha = 0;
            action?.Invoke();
        }
    }

    public void Hide()
    {
        _canvasGroup.alpha = 0;
        // This is the only place isHide becomes true; HideAnimated does not set it.
        isHide = true;
    }

    private void OnEnable()
    {
        var gameStateMachine = VContainer.IObjectResolverExtensions.Resolve<MasterGameStateMachine>(CoreLifetimeScope.SharedContainer);
        if (gameStateMachine.CurrentState == MasterGameState.Playing)
        {
            ShowAnimated();
        }
        else
        {
            Hide();
        }
    }

    private void OnDisable()
    {
        HideAnimated();
    }
    private void KillSeq()
    {
        if (seq != null)
        {
            seq.Kill();
            seq = null;
        }
    }
}
