/*
 * The main menu screen shows the build label, starts the game or opens settings after a short
 * button feedback delay, and quits the application. While it is enabled, the game manager's
 * hover-animation event plays or stops the arrow tweens on the main screen buttons. The same event
 * sets isShowOptions, which blocks further button actions.
 */
using NORDEVEX;
using DG.Tweening;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIMainMenuScreen : UIScreenBase
    {
        [SerializeField] private TextMeshProUGUI txtVersion;

        [SerializeField] private float buttonClickDelay = 0.05f;
        [SerializeField] private float buttonAnimationDuration = 0.15f;
        [SerializeField] Transform groupButton;
        [SerializeField] private UICredits _uiCredits;

        private IMainMenuManager _mainMenuManager;
        private UIMainMenuScreenMovement _movement;

        private bool isShowOptions = false;
        public bool IsShowOptions => isShowOptions;

        private void Awake()
        {
            var gameConfig = Resources.Load<GameConfig>("GameConfig");
            _mainMenuManager = CoreLifetimeScope.SharedContainer.Resolve<IMainMenuManager>();
            _movement = GetComponent<UIMainMenuScreenMovement>();
            // The label reads "Beta Build v" or "Build v" followed by Application.version,
            // depending on the GameConfig loaded from Resources.
            var type = gameConfig.isBetaBuild ? "Beta Build" : "Build";
            txtVersion.text = type + " v" + Application.version;
        }
        
        public bool CheckDataGame()
        {
            return false;
        }

        public void StartGame()
        {
            // Nothing happens without a selected button, or once the main menu manager reports
            // that the game has started, so repeated presses cannot start it twice.
            if (_movement.CurrentSelectedButton == null || _mainMenuManager.IsStartGame)
            {
                return;
            }
            OnClickAction(() =>
            {
                _mainMenuManager.StartGame();
            });
            // The credits are hidden at once, not after the delayed action.
            _uiCredits.Hide(true);
        }

        public void OptionsGame()
        {
            if (_movement.CurrentSelectedButton == null)
            {
                return;
            }
            OnClickAction(() =>
            {
                TAGameManager.Instance.ShowUISettings();
            });
            _uiCredits.Hide(true);
        }

        public void ContinueGame()
        {
        }

        public void ExitGame()
        {
            Application.Quit();
        }

        #region Actions

        private void OnClickAction(TweenCallback callback = null)
        {
            if (callback == null) return;
            if (isShowOptions) return;
            // The selected button's feedback plays first. The callback runs buttonClickDelay
            // seconds later, 0.05 by default, through a DOTween sequence.
            _movement.CurrentSelectedButton.PlayFeedbacks(buttonAnimationDuration);
            DOTween.Sequence()
                .AppendInterval(buttonClickDelay)
                .AppendCallback(callback);
        }
        #endregion

        private void OnTweenArrow(bool isOn)
        {
            // An off state marks options as showing, which makes OnClickAction ignore presses
            // until the arrows are turned on again.
            isShowOptions = !isOn;
            UIMainScreenButton[] mainScreenButtons = groupButton.GetComponentsInChildren<UIMainScreenButton>();
            if (mainScreenButtons.Length > 0)
            {
                foreach (var type in mainScreenButtons)
                {
                    if (isOn)
                    {
                        type.PlayTweenArrow();
                    }
                    else
                    {
                        type.StopTweenArrow();
                    }
                }
            }
        }

        private void OnEnable()
        {
            // Subscribing in OnEnable and unsubscribing in OnDisable keeps the handler attached
            // only while the screen is enabled.
            TAGameManager.Instance.eventOnMainMenuHoverAnimation += OnTweenArrow;
        }

        private void OnDisable()
        {
            TAGameManager.Instance.eventOnMainMenuHoverAnimation -= OnTweenArrow;
        }
    }
}
