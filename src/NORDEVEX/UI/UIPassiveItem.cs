/*
 * Builds and refreshes one passive upgrade card in a shop: its localized name and description, its
 * price, a row of level pips, a next-rank preview and an icon. SetupPassive creates the pips and
 * then calls UpdatePrice, which in turn refreshes the texts and the next-rank line. While enabled,
 * the card re-runs UpdatePrice whenever DataManager reports a material change. PerformUpgrade
 * hands the purchase to DataManager. UpdateData then lights the pips for the new level and plays a
 * feedback on the newest one.
 */
using System.Collections.Generic;
using I2.Loc;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI {
    public class UIPassiveItem : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI textName;
        [SerializeField] private TextMeshProUGUI textDes;
        [SerializeField] private TextMeshProUGUI textPrice;

        [SerializeField] private UIUpgradeLevel upgradeLevelPrefab;
        [SerializeField] private Transform upgradeLevelContainer;

        [SerializeField] private Button upgradeButton;
        [SerializeField] private UIHandlePointer _handlePointer;
        
        public PassiveData PassiveData { get; set; }


        /// <summary>
        /// Colours for the next-rank label and its value. The value colour is also used to tint the
        /// numbers in the description.
        /// </summary>
        [Header("text next rank")]
        [SerializeField] private TextMeshProUGUI textNextRank;

        [SerializeField] private Color colorLabelNextRank;
        [SerializeField] private Color colorValueNextRank;

        [Header("Feedback")]
        [SerializeField] private MMFeedbacks feedbackUpgradeButton;
        
        [SerializeField] private MMFeedbacks feedbackUpgradeLevel;

        [Header("Icon")]
        [SerializeField] private Image icon;
        [SerializeField] private bool isUpdateIcon;
        
        /// <summary>
        /// One entry per level pip, indexed from 0 for level 1.
        /// </summary>
        private List<UIUpgradeLevel> listUpgradeLevels = new();

        private bool isHover;
        
        private ISoundPlayer _soundPlayer;
        
        private IGameStateProvider _stateProvider;

        public UIHandlePointer HandlePointer => _handlePointer;
        
        private void Start() {
            _soundPlayer =
                CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _stateProvider =
                CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        }

        public void SetupPassive(PassiveData passive, int upgradeLevel) {
            // Resolved here as well as in Start, so the card works when set up before Start has
            // run.
            if (_stateProvider == null) {
                _stateProvider =
                    CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            }
            this.PassiveData = passive;
            upgradeButton.onClick.AddListener(PerformUpgrade);
            RGUtility.ClearChildren(upgradeLevelContainer, true);
            // One pip per possible level, lit for each level already owned. For example, maxLevel
            // 5 and upgradeLevel 2 light pips 0 and 1.
            for (int i = 0; i < passive.maxLevel; i++) {
                var button = Instantiate(upgradeLevelPrefab, upgradeLevelContainer);
                button.IsOn = upgradeLevel > i;
                listUpgradeLevels.Add(button);
            }

            UpdatePrice();
            UpdateIcon(passive);
        }

        public void UpdateData(int level) {
            if (listUpgradeLevels.Count > 0) {
                for (int i = 0; i < listUpgradeLevels.Count; i++) {
                    listUpgradeLevels[i].IsOn = level > i;
                    // Only the pip for the newest level plays the feedback. Level 3 lights pips 0
                    // to 2 and plays pip 2, while level 0 plays none.
                    if (i == level - 1) {
                        listUpgradeLevels[i].PlayFeedBacks(feedbackUpgradeLevel);
                    }
                }
                
                UpdatePrice();
            } 
        }

        public void UpdatePrice() {
            var price = DataManager.Instance.GetUpgradePrice(PassiveData.passiveID);
            // A price of -1 from DataManager hides the upgrade button. The interactable flag below
            // is still computed for it.
            if (price == -1) {
                upgradeButton.gameObject.SetActive(false);
            }
            else {
                textPrice.text = price.ToString();
                upgradeButton.gameObject.SetActive(transform);
            }
            UpdateText();
            UpdateNextRank();
            // The button is interactable only when the price is covered by material1.
            upgradeButton.interactable = price <= DataManager.Instance.GlobalGameData.material1;
        }

        public void PerformUpgrade() {
            // Clicks count only while UIHandlePointer reports the pointer over this card.
            if (!_handlePointer.IsHover) {
                return;
            } 
            
            var price = DataManager.Instance.GetUpgradePrice(PassiveData.passiveID);
            // Sound and button feedback play only when the upgrade is affordable and a price
            // exists. The call to DataManager below runs in either case.
            if (upgradeButton.interactable && price != -1) {
                _soundPlayer.PlayUISound(GameSoundID.UIPassiveUpgradeSFX);
                feedbackUpgradeButton.PlayFeedbacks();
            }
            
            DataManager.Instance.UpgradePassive(PassiveData.passiveID);
        }
        

        public void TestGetPrice(int level) {
            Debug.LogError(PassiveData.GetUpgradePrice(level));
        }

        private void OnEnable() {
            UpdatePrice();
            DataManager.Instance.OnChangeMaterialValue += UpdatePrice;
        }

        private void OnDisable() {
            DataManager.Instance.OnChangeMaterialValue -= UpdatePrice;
        }

        private void UpdateText() {
            var upgradeLevel = DataManager.Instance.GetCurrentUpgradeLevel(PassiveData.passiveID);
            // The inventory bonus comes from the shared game config, not from the passive's own
            // values.
            var addValueItem = _stateProvider.GameConfig.numberInventorySpace;
            var term = PassiveData.GetPassiveKeyName(PassiveData.passiveID);
            var term2 = $"UI_Upgrade_Character_{PassiveData.passiveID}_Description";
            var localizeName = textName.GetComponent<Localize>();
            var localizeDes = textDes.GetComponent<Localize>();
            if (localizeName) {
                localizeName.SetTerm(term);
            }
            if (localizeDes) {
                localizeDes.SetTerm(term2);
            }

            // The Localize terms are set, but the final text is then written directly from the
            // translation with placeholders substituted.
            var baseText = TranslationUtil.GetTermTranslationSafe(term2);
            if (PassiveData.passiveID == PassiveID.MoreInventorySpace) {
                // For inventory space with levels owned, {0} becomes +numberInventorySpace. {1}
                // becomes the values of levels 1 to the current level joined by slashes, so level
                // 3 gives "v1/v2/v3".
                if (upgradeLevel > 0) {
                    var value = new System.Text.StringBuilder();
                    for (int i = 1; i <= upgradeLevel; i++) {
                        value.Append($"{(i == 1 ? "" : "/")}{PassiveData.GetValuePassive(i, true)}");
                    }
                            
                    baseText = baseText.Replace("{0}", $"+{addValueItem}");
                    baseText = baseText.Replace("{1}", value.ToString());
                }
                else {
                    // At level 0 a separate LV0 term is used, with {0} filled by a coloured "+0".
                    var baseText2 = TranslationUtil.GetTermTranslationSafe($"UI_Upgrade_Character_MoreInventorySpace_LV0");
                    baseText2 = baseText2.Replace("{0}", $"<color=#{colorValueNextRank.ColorToHex()}>+{0}</color>");
                    baseText = baseText2;
                }
            }
            else {
                // Other passives fill {0} with a coloured sign, the value at the current level and
                // the short format suffix.
                baseText = baseText.Replace("{0}", $"<color=#{colorValueNextRank.ColorToHex()}>{PassiveData.GetStringPositive()}{PassiveData.GetValuePassive(upgradeLevel, true)}{PassiveData.shortFormat}</color>");
            }
            
            textName.text = TranslationUtil.GetTermTranslationSafe(term);
            textDes.text = baseText;
        }

        private void UpdateNextRank() {
            var upgradeLevel = DataManager.Instance.GetCurrentUpgradeLevel(PassiveData.passiveID);
            // At max level there is no next rank, so the line is hidden. Otherwise it shows the
            // value for the next level up.
            if (upgradeLevel == PassiveData.maxLevel) {
                textNextRank.gameObject.SetActive(false);
            }
            else {
                textNextRank.gameObject.SetActive(true);
                var term = $"UI_Upgrade_Character_Next_Rank";
                var localize = textNextRank.GetComponent<Localize>();
                if (localize) {
                    localize.SetTerm(term);
                }
                
                var baseText = TranslationUtil.GetTermTranslationSafe(term);
                textNextRank.text =
                    $"<color=#{colorLabelNextRank.ColorToHex()}>{baseText}:</color> <color=#{colorValueNextRank.ColorToHex()}>{PassiveData.GetValuePassive(upgradeLevel + 1, true)}{PassiveData.shortFormat}";
            }
        }

        private void UpdateIcon(PassiveData passiveData) {
            if (icon != null) {
                icon.sprite = passiveData.icon;
                
                var rectTransform = icon.GetComponent<RectTransform>();
                if (rectTransform) {
                    rectTransform.anchoredPosition = passiveData.positionIcon;
                    rectTransform.localRotation = Quaternion.Euler(PassiveData.rotationIcon);
                    // A scale of 0 is treated as unset and keeps unit scale.
                    rectTransform.localScale = passiveData.scaleIcon == 0 ? Vector3.one : new Vector3(passiveData.scaleIcon, passiveData.scaleIcon, passiveData.scaleIcon);
                }
            }
        }
    }
}
