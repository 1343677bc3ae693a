/*
 * Controls the aiming-mode setting with a dropdown and left/right buttons over the
 * CharacterControlMode enum. Dropdown selection, Next and Previous all end in SetAimingModeIndex.
 * That method writes the IntVariable and updates which arrow buttons are visible. A
 * language-change event rebuilds the option texts and reapplies the caption term. The current
 * index and the count are static, so every instance shares them.
 */
using System;
using I2.Loc;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UISettingsAimingMode : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private Button left;
        [SerializeField] private Button right;

        [SerializeField] private IntVariable _aimingMode;
        [SerializeField] private VoidEvent OnLanguageChange;

        /// <summary>
        /// Static, so two instances of this component read and move the same index.
        /// </summary>
        private static int currentIndexAimingMode;
        private static int maxNumberAimingMode;

        private void Awake()
        {
            dropdown.options.Clear();
            // Each option comes from casting its index to the enum, so the list matches the enum
            // only if its values run 0 to count-1; three values give options 0, 1 and 2.
            var total = Enum.GetValues(typeof(CharacterControlMode)).Length;
            for (int i = 0; i < total; i++)
            {
                TMP_Dropdown.OptionData temp = new TMP_Dropdown.OptionData(TranslationUtil.GetTermTranslationSafe($"UI_Settings_AimingMode_{(CharacterControlMode)i}"));
                dropdown.options.Add(temp);
            }

            maxNumberAimingMode = total;

            currentIndexAimingMode = _aimingMode.Value;
            UISettings.SetVisibleButton(currentIndexAimingMode, maxNumberAimingMode, left, right);

            // Registered in Awake and removed only in OnDestroy, so the options are refreshed on a
            // language change even while the object is disabled.
            OnLanguageChange.Register(SetValueDropdown);
        }

        private void Start()
        {
            SettingDropDownList();
        }

        private void OnEnable()
        {
            dropdown.onValueChanged.AddListener(SetAimingModeIndex);
            left.onClick.AddListener(Previous);
            right.onClick.AddListener(Next);
        }

        private void OnDisable()
        {
            dropdown.onValueChanged.RemoveListener(SetAimingModeIndex);
            left.onClick.RemoveListener(Previous);
            right.onClick.RemoveListener(Next);
        }

        private void SetValueDropdown()
        {
            dropdown.options.Clear();

                var total = Enum.GetValues(typeof(CharacterControlMode)).Length;
                for (int i = 0; i < total; i++)
                {
                    TMP_Dropdown.OptionData temp = new TMP_Dropdown.OptionData(TranslationUtil.GetTermTranslationSafe($"UI_Settings_AimingMode_{(CharacterControlMode)i}"));
                    dropdown.options.Add(temp);
                }

            SettingDropDownList();
        }

        private void SettingDropDownList()
        {
            // The modulo keeps the index inside the option list; with 3 modes, a stored value of 4
            // selects index 1.
            var index = _aimingMode.Value % Enum.GetValues(typeof(CharacterControlMode)).Length;
            var item = dropdown.captionText.GetComponent<Localize>();
            var term = $"UI_Settings_AimingMode_{(CharacterControlMode)index}";
            // The caption is driven by a Localize term rather than the option text, so it follows
            // later language switches.
            item.SetTerm(term);
            // WithoutNotify stops restoring the saved choice from calling SetAimingModeIndex and
            // writing the variable back.
            dropdown.SetValueWithoutNotify(index);
        }

        private void SetAimingModeIndex(int index)
        {
            currentIndexAimingMode = index;
            _aimingMode.Value = index;
            UISettings.SetVisibleButton(currentIndexAimingMode, maxNumberAimingMode, left, right);
        }

        public void Next()
        {
            // With 3 modes, Next from index 2 is ignored, and from index 1 it moves to 2.
            if (currentIndexAimingMode < maxNumberAimingMode - 1)
            {
                currentIndexAimingMode++;
                SetAimingModeIndex(currentIndexAimingMode);
                // The dropdown is synced silently, because notifying would call SetAimingModeIndex
                // a second time.
                dropdown.SetValueWithoutNotify(currentIndexAimingMode);
                SoundManager.Instance.PlayUISound(GameSoundID.UIButtonClickSFX);
            }
        }

        public void Previous()
        {
            if (currentIndexAimingMode > 0)
            {
                currentIndexAimingMode--;
                SetAimingModeIndex(currentIndexAimingMode);
                dropdown.SetValueWithoutNotify(currentIndexAimingMode);
                SoundManager.Instance.PlayUISound(GameSoundID.UIButtonClickSFX);
            }
        }

        public void Action(int indexItem)
        {
            var uiSettingsController = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
            // The dropdown opens only when no element is already under control and indexItem
            // equals this object's sibling position. IsControlElement is then set, so further
            // Action calls do nothing until it is cleared.
            if (!uiSettingsController.IsControlElement && transform.GetSiblingIndex() == indexItem)
            {
                uiSettingsController.IsControlElement = true;
                // Passing null event data opens the dropdown list, as a submit press would.
                dropdown.OnSubmit(null);
            }
        }

        private void OnDestroy()
        {
            OnLanguageChange.Unregister(SetValueDropdown);
        }
    }
}
