/*
 * Shows the game-over panel when the state machine enters GameOver and the HUD is meant to be
 * visible. On entry it plays a stinger, tweens the post-processing saturation down and asks
 * GridEndGameController to show the inventory grid. Entering any other state restores saturation
 * and hides the panel; leaving the master Game state also hides it. The buttons send retry, main
 * menu and new run to the game state provider.
 */
using System.Collections.Generic;
using NORDEVEX.FSM;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIGameOver : MonoBehaviour
    {
        [HeaderAttribute("ColorAdjustment Configuration")]
        [SerializeField] float colorAdjustmentDuration = 0.5f;
        [SerializeField] Ease colorAdjustmentEase = Ease.Linear;
        Tween _colorAdjustTween;
        [SerializeField] float targetSaturation = -45f;

        /// <summary>
        /// Guards Initialization so it runs once; OnDestroy only unsubscribes when it has run.
        /// </summary>
        private bool _initialized = false;
        [SerializeField] UnityEngine.Rendering.Volume _targetVolume;
        private ColorAdjustments _colorAdjustments;
        private float _initialSaturation;
        
        [Header("Elements")]
        [SerializeField] Transform _rootTransform;
        [SerializeField] Transform buttonGroup;

        [Header("Grid When Game End")] 
        [SerializeField] private GridEndGameController gridEndGameController;
        
        [Header("SFX")]
        [SerializeField] GameSoundID stingerSFX = GameSoundID.GameOverStinger;
        
        // internal service provider
        ISoundPlayer _soundPlayer;
        IGameStateProvider _gameStateProvider;
        MasterGameStateMachine _masterStateMachine;
        ICursorManager _cursorManager;
        IMainMenuManager _mainMenuManager;
        
        List<StatisticsValue> statisticsValues = new List<StatisticsValue>();

        bool _adjusted;
        void Awake()
        {
            Initialization();
        }

        void Initialization()
        {
            if (_initialized) return;
            _initialized = true;

            // cache service
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            // Requires the volume profile to contain a ColorAdjustments override; its saturation
            // at startup becomes the value restored later.
            _targetVolume.profile.TryGet(out _colorAdjustments);
            _initialSaturation = _colorAdjustments.saturation.value;
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _mainMenuManager = CoreLifetimeScope.SharedContainer.Resolve<IMainMenuManager>();
            
            // add listener to GameStateMachine
            GameStateMachine.Instance.onStateEnter += HandleStateEnter;
            _masterStateMachine.OnStateChange += HandleMasterGameStateDidChange;
            
            // The panel starts hidden until a GameOver state arrives.
            _rootTransform.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            if (_initialized) _masterStateMachine.OnStateChange -= HandleMasterGameStateDidChange;
            if (_initialized && GameStateMachine.Instance != null)
            {
                GameStateMachine.Instance.onStateEnter -= HandleStateEnter;
            }
        }

        
        void HandleMasterGameStateDidChange(MasterGameState masterGameState) {
            // Only hides the panel; saturation stays adjusted until a game state other than
            // GameOver is entered.
            if (masterGameState != MasterGameState.Game && _rootTransform != null && _rootTransform.gameObject.activeSelf) {
                _rootTransform.gameObject.SetActive(false);
            }
        }
        
        void HandleStateEnter(StateID stateID)
        {
            if (stateID == StateID.GameOver)
            {
                // When ShouldShowHUD is false, GameOver passes with no sound, panel or grid.
                if (_gameStateProvider.ShouldShowHUD)
                {
                    _soundPlayer.PlayUISound(stingerSFX);
                    DoColorAdjust();
                    _rootTransform.gameObject.SetActive(true);
                    gridEndGameController.ShowInventoryGridEndGame();
                }
            }
            else
            {
                if (_adjusted) {
                    ResetColorAdjust();
                }
                
                if (_rootTransform.gameObject.activeSelf)
                {
                    _rootTransform.gameObject.SetActive(false);
                }
            }
        }

        void DoColorAdjust() {
            // The getter always returns the cached start value, so the tween runs from startup
            // saturation to targetSaturation (e.g. 0 to -45 over 0.5 s), writing each step through
            // Override.
            _colorAdjustTween = DOTween.To(()=> { return _initialSaturation;}, value => { _colorAdjustments.saturation.Override(value); }, targetSaturation, colorAdjustmentDuration).SetEase(colorAdjustmentEase);
            _adjusted = true;
        }

        void ResetColorAdjust() {
            if (_colorAdjustTween != null) {
                // Killing the tween first stops a running one from overwriting the restored value
                // on its next update.
                _colorAdjustTween.Kill();
                _colorAdjustTween = null;
            }
            _colorAdjustments.saturation.Override(_initialSaturation);
            _adjusted = false;
        }

        public void ActionRetry()
        {
            _gameStateProvider.RestartRun();
        }

        public void ActionMainMenu()
        {
            _gameStateProvider.GoToMainMenu();
            // Clears the cursor manager's character flag after leaving the run, as ActionNewRun
            // also does.
            _cursorManager.IsCharacterInitialized = false;
        }

        public void ActionNewRun()
        {
            // Hides the panel directly before switching; retry and main menu leave hiding to the
            // state handlers.
            if (_rootTransform.gameObject.activeSelf)
            {
                _rootTransform.gameObject.SetActive(false);
            }

            _gameStateProvider.GoToCharacterSelect();
            _cursorManager.IsCharacterInitialized = false;
        }
    }
}
