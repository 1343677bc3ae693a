/*
 * Shows or hides the in-game HUD by toggling a canvas group, and passes visibility requests on to
 * its difficulty and meta-currency widgets. On Awake it subscribes ShowUIHUD to the main menu
 * manager's show event, so that event drives the HUD's alpha and interactivity.
 */
using NORDEVEX;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIHUD : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private HUDUIDifficulty difficulty;
        [SerializeField] private UIMetaCurrency metaCurrency;
        
        private bool _initialized = false;

        private void Initialization()
        {
            // This guard keeps repeated calls from subscribing the handler to the main menu event
            // more than once.
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            var mainMenuManager = CoreLifetimeScope.SharedContainer.Resolve<IMainMenuManager>();
            mainMenuManager.eventShowMainMenu += ShowUIHUD;
        }
        
        private void Awake()
        {
            Initialization();
        }

        /// <summary>
        /// Visibility is read back from alpha, so any alpha above zero counts as shown.
        /// </summary>
        public bool IsShow => canvasGroup.alpha > 0;

        public void ShowUIHUD(bool isShow)
        {
            canvasGroup.interactable = isShow;
            canvasGroup.alpha = isShow ? 1 : 0;
        }

        public void ShowUIHUDDifficulty(bool isShow)
        {
            difficulty.SetVisibility(isShow);
        }

        public void ShowMetaCurrency(bool isShow)
        {
            metaCurrency.SetVisibility(isShow);
        }
        
        public void ForceShowMetaCurrency(bool isShow)
        {
            metaCurrency.ForceShowUI(isShow);
        }
    }
}
