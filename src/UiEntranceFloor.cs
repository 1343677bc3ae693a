/*
 * A prompt that fades in and out through a CanvasGroup and shows an input icon matching the
 * current controller type. Awake resolves the pause service from the shared container and starts
 * the object inactive. Pausing hides the prompt at once, and unpausing fades it back in only if it
 * was showing. isShowing stays true until a fade-out completes, so a prompt hidden by a pause
 * returns afterwards. HideAnimation runs its callback once the fade-out reaches half its duration
 * and deactivates the object when the fade ends.
 */
using System;
using NORDEVEX;
using NORDEVEX.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using VContainer;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;

public class UiEntranceFloor : MonoBehaviour
{
    [SerializeField] private float durationTween = 0.2f;
    [SerializeField] private Ease easeTween = Ease.OutQuad;
    
    [SerializeField] private Vector2 viewportPosOffset;
    [SerializeField] private Image currentIcon;
    [SerializeField] private CanvasGroup canvasGroup;

    [Header("Icon")]
    [SerializeField] private Sprite iconKeyboard;
    [SerializeField] private Sprite iconXbox;
    [SerializeField] private Sprite iconPS;

    [Inject] private IPauseGame _pauseGame;

    private bool isShowing = false;
    public bool IsShowing => isShowing;
    private bool isHiding = false;

    public Tween _fadeTween;

    private void Awake() {
        // Replaces any injected value with one resolved from the shared container; the handlers
        // added here are removed in OnDestroy.
        _pauseGame = CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();
        _pauseGame.OnPauseGame += OnPauseGame;
        _pauseGame.OnUnpauseGame += OnUnPauseGame;

        // Starts hidden; isShowing stays false until ShowAnimation runs.
        this.gameObject.SetActive(false);
        isShowing = false;
    }

    private void OnEnable() {
        UpdateUIIcon();
    }

    private void Update() {
        UpdateUIIcon();
    }

    public void ShowAnimation() {
        // Acts only when inactive or fading out, so repeated calls do not restart a running fade-in.
        if (!this.gameObject.activeSelf || isHiding) {
            isHiding = false;

            this.gameObject.SetActive(true);
            canvasGroup.alpha = 0f;

            if (_fadeTween != null) {
                // Killing the previous fade, which may be a fade-out, stops its OnComplete from
                // deactivating the object after the fade-in begins.
                _fadeTween.Kill();
            }

            _fadeTween = canvasGroup.DOFade(1f, durationTween).SetEase(easeTween);

            isShowing = true;
        }
    }


    public void HideAnimation(Action callback = null) {
        // Example: a durationTween of 0.2 runs the callback once 0.1 seconds of the fade-out have
        // passed.
        float halfTime = durationTween * 0.5f;

        bool isHalfwayPassed = false;

        // If the object is already inactive, nothing runs and the callback is never invoked.
        if (this.gameObject.activeSelf) {
            
            if (_fadeTween != null) {
                _fadeTween.Kill();
            }

            Tween tween = canvasGroup.DOFade(0f, durationTween).SetEase(easeTween);
            _fadeTween = tween;
            isHiding = true;
            tween.OnUpdate( () => {
                    // The flag makes the callback run only once, even though OnUpdate fires on
                    // every tween step.
                    if (tween.position >= halfTime && !isHalfwayPassed) {
                        Debug.Log("Half way passed");
                        isHalfwayPassed = true;
                        callback?.Invoke();
                    }

                })
                .OnComplete(() => {
                    this.gameObject.SetActive(false);
                    isShowing = false;
                    isHiding = false;
                });
        }
    }

    void UpdateUIIcon() {
        ControllerMapType type = ControllerMapManager.Instance.GetControllerMapType();
        // Assigns the sprite only when it differs, since this runs every frame.
        if (currentIcon.sprite != SwitchIcon(type)) {
            currentIcon.sprite = SwitchIcon(type);
        }
    }

    Sprite SwitchIcon(ControllerMapType controllerMapType) {

        switch (controllerMapType) {

            case ControllerMapType.Default:
                return iconKeyboard;
            case ControllerMapType.Gamepad:
                return iconXbox;
            case ControllerMapType.GamepadPS:
                return iconPS;

            // Any other controller type falls back to the keyboard icon.
            default:
                return iconKeyboard;
        }
    }

    void OnUnPauseGame() {
        if (!isShowing) {
            return;
        }
        ShowAnimation();
    }

    private void OnPauseGame() {
        // Deactivates without clearing isShowing, so OnUnPauseGame fades the prompt back in.
        this.gameObject.SetActive(false);
    }

    void OnDestroy() {
        _pauseGame.OnPauseGame -= OnPauseGame;
        _pauseGame.OnUnpauseGame -= OnUnPauseGame;
    }
}
