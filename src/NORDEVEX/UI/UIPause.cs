/*
 * Runs the pause screen. Entering the Paused state plays a stinger, fills a stat panel and shows
 * the root. Entering any other state hides the panel with an animation and then the root. Services
 * are resolved once by the guarded Initialization. The stat panel is built in full on the first
 * pause and only has its values updated on later pauses. A character reload rebuilds it if it
 * already exists. After the first build, gold updates refresh the stats, but only for characters
 * with the gold-converter perk.
 */
using I2.Loc;
using System.Linq;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI {
    public class UIPause : MonoBehaviour {
        bool _initialized = false;

        [Header("Elements")]
        [SerializeField] private Transform _rootTransform;
        [SerializeField] private Transform buttonGroup;
        [SerializeField] private UIStatPanelV2 uiStatPanel;
        
        private ISoundPlayer _soundPlayer;
        private IPauseGame _pauseGame;
        private IGameStateProvider _gameStateProvider;
        private ICursorManager _cursorManager;
        private ICharacterStatProvider _characterStatProvider;
        private StatManifest _statManifest;
        private ICharacterActor _characterActor;

        [Header("SFX")]
        [SerializeField] private GameSoundID stingerSFX = GameSoundID.UIPauseStingSFX;
        
        private bool _isStatPanelInitialized = false;

        /// <summary>
        /// Loaded from Resources on first access and cached.
        /// </summary>
        public StatManifest StatManifest {
            get {
                if(_statManifest == null) {
                    _statManifest = Resources.Load<StatManifest>("Manifests/StatManifest");
                }
                return _statManifest; 
            }
        }

        void Awake() => Initialization();

        void Initialization() {
            // Guards against running twice, which would resolve services again and add duplicate
            // event subscriptions.
            if(_initialized) {
                return;
            }
            _initialized = true;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _pauseGame = CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();

            FSM.GameStateMachine.Instance.onStateEnter += HandleStateEnter;
            // The pause root starts hidden until the Paused state is entered.
            _rootTransform.gameObject.SetActive(false);
            
            _characterStatProvider.eventCharacterLoaded += HandleCharacterLoaded;
        }

        private void HandleCharacterLoaded() {
            // A reload before the first pause does nothing, because ShowPanel will do the full
            // build then. Later reloads rebuild without re-running the one-time setup.
            if (_isStatPanelInitialized) {
                CreateStatPanel(false, _characterStatProvider.CharacterStat, _characterStatProvider.CharacterData);
            }
        }

        void OnDestroy() {
            if(_initialized && FSM.GameStateMachine.Instance != null) {
                FSM.GameStateMachine.Instance.onStateEnter -= HandleStateEnter;
            }
            if(_initialized && _characterStatProvider != null) {
                _characterStatProvider.eventCharacterLoaded -= HandleCharacterLoaded;
                _characterStatProvider.eventCharacterGoldUpdated -= UpdateGoldBasedStat;
            }
        }

        private void HandleStateEnter(FSM.StateID stateID) {
            if(stateID == FSM.StateID.Paused) {
                _soundPlayer.PlayUISound(stingerSFX);
                ShowPanel();
                _rootTransform.gameObject.SetActive(true);
            } else {
                // Leaving pause, or entering any non-paused state, hides the stat panel with an
                // animation and then deactivates the root if it is still active.
                uiStatPanel.HideAnimated(() => {
                    if (_rootTransform.gameObject.activeSelf) {
                        _rootTransform.gameObject.SetActive(false);
                    }
                });
            }
        }

        public void ActionResume() {
            _pauseGame.UnpauseGame();
        }

        public void ActionMainMenu() {
            // The game is unpaused before leaving for the main menu, and the cursor manager's
            // character flag is reset.
            _pauseGame.UnpauseGame();
            _gameStateProvider.GoToMainMenu();
            _cursorManager.IsCharacterInitialized = false;
        }

        public void ActionSettings() {
            // The pause root is hidden so the settings screen shows alone.
            if (_rootTransform.gameObject.activeSelf) {
                _rootTransform.gameObject.SetActive(false);
            }

            TAGameManager.Instance.ShowUISettings();
        }

        void ShowPanel() {
            var characterStat = _characterActor.GetRealCharacterStat();
            // The first pause builds the panel and sets the gold subscription. Later pauses only
            // push the current stat values.
            if (!_isStatPanelInitialized) {
                CreateStatPanel(true, characterStat, _characterStatProvider.CharacterData);
                _isStatPanelInitialized = true;
            } else {
                uiStatPanel.UpdateStatValue(characterStat);
            }
            uiStatPanel.UpdateCurrentHealth();
        }

        public void CreateStatPanel(bool initialSetup, CharacterStat characterStat, CharacterData characterData) {
            // Panel initialization and the gold subscription happen only on the first build, so
            // rebuilds do not subscribe twice.
            if (initialSetup) {
                uiStatPanel.Initialization();
                _characterStatProvider.eventCharacterGoldUpdated += UpdateGoldBasedStat;
            }
            uiStatPanel.ClearContents();
            // Rows come from StatManifest groups. Each value is looked up by stat key in the
            // character data's base stats.
            var characterDataStats = CharacterStat.GetListStat(characterData.stat);
            foreach (var group in StatManifest.list) {
                foreach (var stat in group.listStat) {
                    // Health rows use CharacterManager's live values, floored, so 57.8 shows as
                    // 57.
                    if (stat.key == "currentHealth") {
                        uiStatPanel.CreateStatValue(stat, $"{Mathf.Floor(CharacterManager.Instance.Health)}");
                        uiStatPanel.UpdateCurrentHealth();
                    }
                    else if (stat.key == "maxHealth") {
                        uiStatPanel.CreateStatValue(stat, $"{Mathf.Floor(CharacterManager.Instance.MaxHealth)}");
                        uiStatPanel.UpdateMaxHealth();
                    }
                    else {
                        uiStatPanel.CreateStatValue(stat, characterDataStats[stat.key]);
                    }
                }
                // A 20-unit gap separates each manifest group.
                uiStatPanel.CreateSpace(20);
            }
            
            // The real stats then overwrite the base values that were written into the rows.
            uiStatPanel.UpdateStatValue(characterStat);
        }

        private void UpdateGoldBasedStat(int gold) {
            // Skipped while this object is inactive.
            if (!gameObject.activeSelf) {
                return;
            }

            // Gold changes affect stats only through an AccumulatedGoldConverter perk whose
            // resolver is of that type, so only then are the values refreshed.
            bool HasGoldPerk(CharacterData data) {
                return data.perks.Any(x =>
                    x.perkType == CharacterPerk.PerkType.AccumulatedGoldConverter && 
                    x.resolver is AccumulatedGoldConverter);
            }

            if (HasGoldPerk(_characterStatProvider.CharacterData)) {
                uiStatPanel.UpdateStatValue(_characterActor.GetRealCharacterStat());
            } 
        }
    }
}
