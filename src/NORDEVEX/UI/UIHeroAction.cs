/*
 * Displays a prompt for a hero action, with a translated label and an input icon that matches the
 * active controller type, and fades it in and out with DOTween. It resolves the pause service in
 * Awake. On pause it hides the prompt instantly, and on unpause it shows it again if it was
 * showing, using isShowing and currentAction as the remembered state. Show and HideAnimation both
 * depend on whether the GameObject is active, and the icon is refreshed on enable and on every
 * frame.
 */
using System;
using NORDEVEX;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIHeroAction : MonoBehaviour
    {
        [SerializeField] private Image currentIcon;
        [SerializeField] protected CanvasGroup currentCanvasGroup;
        [SerializeField] protected TextMeshProUGUI text;
        [SerializeField] private float anchorHeight = 3f;
        
        [Header("Icon")]
        [SerializeField] private Sprite iconKeyboard;
        [SerializeField] private Sprite iconXbox;
        [SerializeField] private Sprite iconPS;
        
        [Header("Tween Animation")]
        [SerializeField] protected float durationTween = 0.2f;
        [SerializeField] protected Ease easeTween = Ease.OutQuad;

        [Header("ShakeConfig")]
        [SerializeField] private float shakeDuration = 0.2f;
        [SerializeField] private float shakeStrength = 15f;
        [SerializeField] private int shakeVibrato = 25;
        
        [Inject] private IPauseGame _pauseGame;

        public bool IsShowing => isShowing;
        
        protected bool isShowing;
        private HeroActions currentAction;
        
        protected virtual void Awake()
        {
            // The pause service is taken from the shared container here, which overwrites anything
            // placed in the injected field. The prompt then starts inactive and transparent, with
            // no action.
            _pauseGame = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();
            _pauseGame.OnPauseGame += OnPauseGame;
            _pauseGame.OnUnpauseGame += OnUnPauseGame;
            gameObject.SetActive(false);
            currentCanvasGroup.alpha = 0f;
            isShowing = false;
            currentAction = HeroActions.None;
        }
        
        protected virtual void OnUnPauseGame()
        {
            if (!isShowing) 
            {
                return;
            }

            if (currentAction == HeroActions.None)
            {
                return;
            }

            // OnPauseGame deactivated the object without clearing isShowing or currentAction, so
            // Show passes its active check and restores the same action without a fade.
            Show(true, currentAction);
        }

        private void OnPauseGame()
        {
            // This hides the prompt instantly rather than with a tween, and leaves isShowing and
            // currentAction untouched so OnUnPauseGame can bring it back.
            currentCanvasGroup.alpha = 0f;
            gameObject.SetActive(false);
        }

        public void Show(bool useAnimation, HeroActions heroActions)
        {
            // An already active prompt is left as it is, so calling Show again cannot change the
            // action or the text until the prompt has been hidden.
            if (gameObject.activeSelf)
            {
                return;
            }
            
            gameObject.SetActive(true);
            currentAction = heroActions;
            SetText(heroActions);
            isShowing = true;
            if (useAnimation)
            {
                currentCanvasGroup.DOFade(1, durationTween).SetEase(easeTween);
            }
            else
            {
                currentCanvasGroup.alpha = 1;
            }
        }

        private void SetText(HeroActions heroActions)
        {
            var textAction = "";
            if (heroActions == HeroActions.StatueSeal)
            {
                textAction = "???";
            }
            else
            {
                // The term key is built from the enum name, so a value named Foo looks up
                // "UI_Starting_Area_Foo". StatueSeal skips the lookup and shows "???".
                textAction = TranslationUtil.GetTermTranslationSafe("UI_Starting_Area_" + heroActions.ToString());
            }

            text.text = textAction;
        }

        public virtual void HideAnimation(Action callback = null)
        {
            // When the prompt is already inactive this does nothing and never calls the callback.
            // Otherwise the state is cleared, and the callback runs, only after the fade-out
            // completes.
            if (gameObject.activeSelf)
            {
                currentCanvasGroup.DOFade(0, durationTween).SetEase(easeTween).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    isShowing = false;
                    currentAction = HeroActions.None;
                    callback?.Invoke();
                });
            }
        }

        private Sprite SwitchIcon(ControllerMapType controllerMapType)
        {
            switch (controllerMapType)
            {
                case ControllerMapType.Keyboards:
                    return iconKeyboard;
                case ControllerMapType.XBox:
                    return iconXbox;
                case ControllerMapType.PS:
                    return iconPS;
                // Any controller type not listed falls back to the keyboard icon.
                default:
                    return iconKeyboard;
            }
        }

        private void UpdateUIIcon()
        {
            var controllerMapType = ControllerMapManager.Instance.GetControllerMapType();
            // Assigning the sprite only when it differs avoids reassigning the image on every
            // frame from Update.
            if (currentIcon.sprite != SwitchIcon(controllerMapType))
            {
                currentIcon.sprite = SwitchIcon(controllerMapType);
            }
        }
        
        private void OnEnable()
        {
            UpdateUIIcon();
        }
        
        private void Update()
        {
            UpdateUIIcon();
        }

        private bool isShake;
        public Tween Shake()
        {
            isShake = true;
            // isShake is true from this call until the shake tween completes. The tween is
            // returned so callers can chain it or kill it.
            return transform.DOShakePosition(shakeDuration, strength: shakeStrength, vibrato: shakeVibrato).OnComplete(()=>isShake = false);
        }

        private void OnDestroy()
        {
            // Unsubscribing here stops the pause service's events from calling into this destroyed
            // component.
            _pauseGame.OnPauseGame -= OnPauseGame;
            _pauseGame.OnUnpauseGame -= OnUnPauseGame;
        }
    }
}
