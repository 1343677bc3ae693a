/*
 * Drives the in-run HUD: health or health-with-shield bars, an experience bar, gold, in-run meta
 * currency, pending level-up points, an optional DPS readout and a control-mode label. Awake loads
 * the DPS toggle from PlayerPrefs into a shared IntVariable. Start resolves the level spawner and
 * master state machine from CoreLifetimeScope.SharedContainer, subscribes to CharacterManager
 * events and draws initial values, so the CharacterManager and GameStateMachine singletons must
 * exist by then. Each event redraws only its own piece, while a level load redraws several through
 * Refresh. The game state hides the HUD by deactivating its GameObject; the master state hides it
 * through the CanvasGroup alpha.
 */
using DuloGames.UI;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using System;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.FSM
{
    public class UIDisplayStats : MonoBehaviour
    {
        /// <summary>
        /// Cached in Start from CharacterManager.Instance; the update methods read character values
        /// through it.
        /// </summary>
        private CharacterManager managerInstance;
        private GameStateMachine stateMachineInstance;
        private ILevelSpawner _levelSpawner;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private MMProgressBar healthBar;

        /// <summary>
        /// Shown instead of healthBar while the character has a shield; OnCharacterHealthUpdated
        /// keeps only one of the two active.
        /// </summary>
        [SerializeField]
        private HealthWithShieldBar healthWithShieldBar;

        [SerializeField]
        private MMProgressBar experienceBar;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private TextMeshProUGUI txtLevelUp;

        [SerializeField]
        private TextMeshProUGUI txtLevelUpStat;


        [SerializeField]
        private TextMeshProUGUI txtGold;

        [SerializeField]
        private TextMeshProUGUI txtMetaCurrency;

        [SerializeField]
        private MMFeedbacks feedbackLevelUp;

        [SerializeField]
        private Transform subContainer;

        [SerializeField]
        private Transform levelUpContainer;

        [SerializeField]
        private TextMeshProUGUI txtDps;

        [SerializeField]
        private TextMeshProUGUI txtHealthValue;

        /// <summary>
        /// Shows CharacterManager.CharacterControlMode as plain text.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI txtDebugControlMode;

        [Header("Feedback")]
        [SerializeField]
        private MMFeedbacks feedbackMetaCurrency;

        /// <summary>
        /// Shared 0/1 flag for the DPS readout; any change to it, from here or elsewhere, reaches
        /// OnShowDPSUpdate through Changed.
        /// </summary>
        [Header("Variables")]
        [SerializeField]
        private IntVariable _showDPS;

        /// <summary>
        /// Set whenever the master state changes; true outside InField, and it decides the canvas
        /// alpha.
        /// </summary>
        private bool forceHide = false;



        public void ToggleDPSText()
        {
            // Flips between exactly 0 and 1; assigning Value also raises Changed, which runs
            // OnShowDPSUpdate.
            _showDPS.Value = _showDPS.Value > 0 ? 0 : 1;
            txtDps.gameObject.SetActive(_showDPS.Value > 0);
        }

        private void Awake()
        {
            // A stored positive number means on; anything else, or no key at all, means off, so
            // the variable always starts at 0 or 1.
            if (PlayerPrefs.HasKey("ShowDPS"))
            {
                var value = PlayerPrefs.GetInt("ShowDPS");
                _showDPS.Value = value > 0 ? 1 : 0;
            }
            else
            {
                _showDPS.Value = 0;
            }

            // Registered once in Awake so every later change of _showDPS shows or hides the text.
            _showDPS.Changed.Register(OnShowDPSUpdate);

            Debug.Log("_HUD _showDPS Init " + _showDPS.Value);
        }

        private void OnShowDPSUpdate(int value)
        {
            txtDps.gameObject.SetActive(_showDPS.Value > 0);
            // The text is only refilled when turned on, since UpdateDps returns early while the
            // flag is 0.
            if (value > 0)
            {
                UpdateDps();
            }
        }

        /// <summary>
        /// Runs on each level load to redraw health, gold, meta currency, experience and level-up
        /// points; DPS and control mode are left out.
        /// </summary>
        void Refresh()
        {
            OnCharacterHealthUpdated();
            UpdateGold();
            UpdateMetaCurrency();
            UpdateExp();
            UpdateLevelupPoints();
        }

        /// <summary>
        /// Start is called on the frame when a script is enabled just before
        /// any of the Update methods is called the first time.
        /// </summary>
        void Start()
        {
            // Resolved from the shared container, so that container must be built before this
            // Start runs.
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _levelSpawner.eventLoadLevel += Refresh;

            stateMachineInstance = GameStateMachine.Instance;
            stateMachineInstance.onStateEnter += OnStateEnter;
            var masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            masterStateMachine.OnStateChange += HandleMasterGameStateDidChange;

            managerInstance = CharacterManager.Instance;
            managerInstance.eventCharacterHealthUpdated += OnCharacterHealthUpdated;
            managerInstance.eventExperienceUpdated += OnCharacterExpUpdated;
            managerInstance.eventInventoryPointsUpdated += UpdateLevelupPoints;
            managerInstance.eventCharacterGoldUpdated += OnCharacterGoldUpdated;
            managerInstance.eventCharacterMetaCurrencyUpdated += OnCharacterMetaCurrencyUpdated;
            managerInstance.OnPlayFeedbackMetaCurrencyUpdated += OnPlayFeedbackMetaCurrencyUpdated;
            managerInstance.eventCharacterRevived += OnCharacterRevived;
            managerInstance.eventCharacterDie += OnCharacterDie;
            managerInstance.DPSTracker.eventDPSUpdated += UpdateDps;
            managerInstance.eventControlModeUpdated += UpdateControlMode;
            UpdateGold();
            UpdateMetaCurrency();
            UpdateExp();
            UpdateLevelupPoints();

            txtDps.gameObject.SetActive(_showDPS.Value > 0);
            UpdateDps();

            UpdateControlMode();

            // Applied once by hand with the current state, because the subscription above only
            // reports later changes.
            HandleMasterGameStateDidChange(masterStateMachine.CurrentState);
        }

        private void HandleMasterGameStateDidChange(MasterGameState masterGameState)
        {
            // Any master state other than InField makes the HUD invisible; only alpha changes and
            // the GameObject stays active.
            forceHide = masterGameState != MasterGameState.InField;
            canvasGroup.alpha = forceHide ? 0f : 1f;
        }

        private void UpdateControlMode()
        {
            txtDebugControlMode.text = managerInstance.CharacterControlMode.ToString();
        }

        private void UpdateDps()
        {
            if (_showDPS.Value <= 0)
            {
                return;
            }
            // Both numbers use one decimal: a DamagePerSec of 42.37 and an ExpGainRatio of 0.1234
            // give "Dps: 42.4 Exp: 12.3%".
            txtDps.text = "Dps: " + managerInstance.DPSTracker.DamagePerSec.ToString("F1") +
                " Exp: " + (managerInstance.DPSTracker.ExpGainRatio * 100.0f).ToString("F1") + "%";
        }

        private void UpdateLevelupPoints()
        {
            // Without the level-up label this whole readout is skipped, including the feedback.
            if (txtLevelUp == null)
            {
                return;
            }
            if (managerInstance.InventoryPoints.Count > 0)
            {
                txtLevelUp.gameObject.SetActive(true);
                txtLevelUpStat.gameObject.SetActive(true);
                // Shows the pending point count, e.g. "+3" for three points, and plays the
                // level-up feedback on every call with points pending, including those from Start
                // and Refresh.
                txtLevelUpStat.text = string.Format("+{0}", managerInstance.InventoryPoints.Count);
                feedbackLevelUp.PlayFeedbacks();
            }
            else
            {
                txtLevelUp.gameObject.SetActive(false);
                txtLevelUpStat.gameObject.SetActive(false);
            }
        }

        private void UpdateGold()
        {
            // Unity's object truth test skips the update when the label is unassigned or
            // destroyed.
            if (txtGold) txtGold.text = managerInstance.Gold.ToString();
        }

        private void UpdateMetaCurrency()
        {
            if (txtMetaCurrency) txtMetaCurrency.text = managerInstance.MetaCurrencyInRun.ToString();
        }

        private void UpdateExp()
        {
            var level = managerInstance.CharacterLevel;
            // The bar gets the experience ratio with a maximum of 1, so it fills to that ratio
            // directly: 150 of 600 required gives 0.25.
            float requiredExp = Convert.ToSingle(managerInstance.Experience / managerInstance.RequiredExperience());
            UpdateProgressBar(experienceBar, requiredExp, 1);
        }

        private void OnStateEnter(StateID state)
        {

            // Every state except MainMenu shows the HUD by activating its GameObject.
            if (state != StateID.MainMenu)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void OnCharacterHealthUpdated()
        {

            // Writes the clamped Health back to the manager itself before drawing, rather than
            // capping only the display.
            if (managerInstance.Health > managerInstance.MaxHealth)
                managerInstance.Health = managerInstance.MaxHealth;
            // Shield and plain modes swap which bar object is active, checking activeInHierarchy
            // first so objects are only toggled when needed.
            if (managerInstance.HaveShield)
            {
                if (healthBar.gameObject.activeInHierarchy)
                {
                    healthBar.gameObject.SetActive(false);
                }
                if (!healthWithShieldBar.parent.activeInHierarchy)
                {
                    healthWithShieldBar.parent.SetActive(true);
                }
                UpdateProgressBarHealthWithShield(healthWithShieldBar, managerInstance.Health, managerInstance.MaxHealth, managerInstance.CurrentShieldValue, managerInstance.MaxShieldValue);
                healthWithShieldBar.txtHealth.text = managerInstance.Health.ToString("F0") + "/" + managerInstance.MaxHealth.ToString("F0");
                healthWithShieldBar.txtShield.text = managerInstance.CurrentShieldValue.ToString("F0") + "/" + managerInstance.MaxShieldValue.ToString("F0");
            }
            else
            {
                if (healthWithShieldBar.parent.activeInHierarchy)
                {
                    healthWithShieldBar.parent.SetActive(false);
                }
                if (!healthBar.gameObject.activeInHierarchy)
                {
                    healthBar.gameObject.SetActive(true);
                    // The plain bar is initialised again each time it comes back from hidden,
                    // before it is updated.
                    healthBar.Initialization();
                }
                UpdateProgressBar(healthBar, managerInstance.Health, managerInstance.MaxHealth);
                var healthValue = managerInstance.Health.ToString("F0") + "/" + managerInstance.MaxHealth.ToString("F0");
                // Overheal is appended in green rich text only in plain mode and only when
                // CharacterData exists and has the overheal behaviour, e.g. "80/100 | 25" with 25
                // in green.
                if (managerInstance.CharacterData != null && managerInstance.CharacterData.HasOverhealBehavior)
                {
                    healthValue += " | <color=#00FF00>" + managerInstance.OverHeal.ToString("F0") + "</color>";
                }
                txtHealthValue.text = healthValue;
            }
        }

        private void UpdateProgressBar(MMProgressBar progressBar, float value, float maxValue)
        {
            // Converts to the fraction UpdateBar01 takes: 45 health of 60 gives 0.75.
            float progress = value / maxValue;
            progressBar.UpdateBar01(progress);
        }

        private void UpdateProgressBarHealthWithShield(HealthWithShieldBar healthWithShieldBar, float healthValue, float maxHealthValue, float shieldValue, float maxShieldValue)
        {
            float healthProgress = healthValue / maxHealthValue;
            healthWithShieldBar.healthBar.UpdateBar01(healthProgress);
            // The shield fraction is computed against its own maximum, independently of health.
            float shieldProgress = shieldValue / maxShieldValue;
            healthWithShieldBar.shieldBar.UpdateBar01(shieldProgress);
        }

        private void OnCharacterExpUpdated()
        {
            UpdateExp();
        }

        /// <summary>
        /// Sets an Image's fill amount directly; a missing image is ignored.
        /// </summary>
        private static void UpdateProgress(Image bar, float percentage)
        {
            if (bar == null)
            {
                return;
            }
            bar.fillAmount = percentage;
        }

        void OnCharacterGoldUpdated(int gold)
        {
            if (txtGold == null)
            {
                return;
            }
            // Uses the value carried by the event rather than reading CharacterManager.Gold again.
            txtGold.text = gold.ToString();
        }

        void OnCharacterMetaCurrencyUpdated(int metaCurrency)
        {
            if (txtMetaCurrency == null)
            {
                return;
            }
            txtMetaCurrency.text = metaCurrency.ToString();
        }

        private void OnPlayFeedbackMetaCurrencyUpdated()
        {
            if (feedbackMetaCurrency != null)
            {
                feedbackMetaCurrency.PlayFeedbacks();
            }
        }

        /// <summary>
        /// The icon tint follows life state: white after a revive, gray on death.
        /// </summary>
        private void OnCharacterRevived()
        {
            if (icon == null)
            {
                return;
            }
            icon.color = Color.white;
        }

        private void OnCharacterDie()
        {
            if (icon == null)
            {
                return;
            }
            icon.color = Color.gray;
        }

        /// <summary>
        /// Show and Hide switch the GameObject itself, separately from the alpha fade driven by the
        /// master state.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
