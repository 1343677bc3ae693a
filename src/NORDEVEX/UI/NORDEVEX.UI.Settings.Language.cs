/*
 * Lets the player pick the UI language from a fixed list through a dropdown or left and right
 * buttons, switches I2 Localization to it, and saves the name in PlayerPrefs under "Language". The
 * list, current index and count are static and are built once by LoadSaveLanguage, which Awake
 * calls itself. A change updates the shared language variable, fires the OnChangeLanguage actions
 * of the graphics, screen mode and camera angle settings so they rebuild their labels, and raises
 * the language change event. The row is shown only when the game config enables language control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
	public class UISettingsLanguage : MonoBehaviour, IUISettingsToggleController
	{
		[SerializeField]
		private TMP_Dropdown dropdown;
		[SerializeField]
		private Button left;
		[SerializeField]
		private Button right;
		[SerializeField]
		private StringVariable _language;
		[SerializeField]
		private VoidEvent OnLanguageChange;
		private static int currentIndexLanguage;
		private static int maxNumberLanguage;
		// I2Languages
		private static List<string> languages = new List<string>();

		/// <summary>
		/// Fills the list only while it is empty, so repeated calls do nothing. Korean is added
		/// only when the config allows it, which moves every later entry down by one index, and the
		/// count is taken from the finished list.
		/// </summary>
		public void LoadSaveLanguage() {
			if (!languages.Any()) {
				languages.Add("English");
				languages.Add("Japanese");
				if (DataManager.Instance.GameConfig.useLanguageKorean)
				{
						languages.Add("Korean");	
				}
				languages.Add("Russian");
				languages.Add("Simplified Chinese");
				languages.Add("Traditional Chinese");
				languages.Add("German");
				languages.Add("Vietnamese");
				maxNumberLanguage = languages.Count;
			}
		}

		private void Awake() {
			LoadSaveLanguage();
			
			dropdown.options.Clear();
			foreach (var language in languages) {
				var tmpDropdownOption = new TMP_Dropdown.OptionData(language);
				dropdown.options.Add(tmpDropdownOption);
			}

			SettingDropDownList();
			UISettings.SetVisibleButton(currentIndexLanguage, maxNumberLanguage, left, right);
			
			gameObject.SetActive(DataManager.Instance.GameConfig.useLanguageControl);
		}

		private void OnEnable() {
			dropdown.onValueChanged.AddListener(SetLanguageIndex);
			right.onClick.AddListener(Next);
			left.onClick.AddListener(Previous);
		}

		private void OnDisable() {
			dropdown.onValueChanged.RemoveListener(SetLanguageIndex);
			right.onClick.RemoveListener(Next);
			left.onClick.RemoveListener(Previous);
		}

		private void SettingDropDownList() {
			var curLanguage = PlayerPrefs.GetString("Language");
			for (int i = 0; i < languages.Count; i++) {
				// If the saved name matches no entry, neither the dropdown nor the static index
				// changes.
				if (languages[i] == curLanguage) {
					dropdown.SetValueWithoutNotify(i);
					currentIndexLanguage = i;
					break;
				}
			}
		}

		private void SetLanguage(string language) {
			// Names LocalizationManager does not know are ignored, and then no listener is
			// notified.
			if (LocalizationManager.HasLanguage(language, true, true, true)) {
				LocalizationManager.CurrentLanguage = language;

				_language.Value = language;
				UISettingsGraphics.OnChangeLanguage?.Invoke();
				UISettingsScreenMode.OnChangeLanguage?.Invoke();
				UISettingsCameraAngle.OnChangeLanguage?.Invoke();
				OnLanguageChange.Raise();
			}
		}

		private void SetLanguageIndex(int index) {
			var curLanguage = languages[index];

			currentIndexLanguage = index;
			UISettings.SetVisibleButton(currentIndexLanguage, maxNumberLanguage, left, right);

			SetLanguage(curLanguage);
			
			PlayerPrefs.SetString("Language", curLanguage);
		}

		public void Next() {
			if (currentIndexLanguage < maxNumberLanguage - 1) {
				currentIndexLanguage++;
				SetLanguageIndex(currentIndexLanguage);
				// Silent update, because SetLanguageIndex has already applied and stored the
				// language.
				dropdown.SetValueWithoutNotify(currentIndexLanguage);
				SoundManager.Instance.PlayUISound(GameSoundID.MENU_SETTINGS_SLIDER);
			}
		}

		public void Previous() {
			if (currentIndexLanguage > 0) {
				currentIndexLanguage--;
				SetLanguageIndex(currentIndexLanguage);
				dropdown.SetValueWithoutNotify(currentIndexLanguage);
				SoundManager.Instance.PlayUISound(GameSoundID.MENU_SETTINGS_SLIDER);
			}
		}

		public void Action(int indexItem) {
			var controller = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
			if (controller.IsControlElement == false && transform.GetSiblingIndex() == indexItem) {
				controller.IsControlElement = true;
				dropdown.OnSubmit(null);
			}
		}
	}
}
