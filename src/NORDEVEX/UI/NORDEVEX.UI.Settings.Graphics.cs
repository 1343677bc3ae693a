/*
 * Presents the graphics quality choice as a dropdown with left and right stepping buttons, applies
 * it, and keeps it in PlayerPrefs under "Graphics" as the GraphicQuality integer. The static
 * LoadSaveGraphics fills the shared quality list from every GraphicQuality value and applies the
 * saved or default level. Instances read that list in Awake, so it must run first or the dropdown
 * stays empty. The list, current index and count are static and shared by every instance. Language
 * changes arrive through the static OnChangeLanguage action, which rebuilds the translated labels
 * and reselects the saved entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
	public class UISettingsGraphics : MonoBehaviour, IUISettingsToggleController
	{
		[SerializeField]
		private TMP_Dropdown dropdown;
		[SerializeField]
		private Button left;
		[SerializeField]
		private Button right;
		/// <summary>
		/// Position in graphicQualities, not the enum value; Next and Previous keep it within
		/// 0..maxNumberGraphic-1.
		/// </summary>
		private static int currentIndexGraphic;
		private static int maxNumberGraphic;
		private static List<GraphicQuality> graphicQualities = new List<GraphicQuality>();
		/// <summary>
		/// UISettingsLanguage.SetLanguage invokes this after the current language changes, and each
		/// enabled instance answers with SetValueDropdown.
		/// </summary>
		public static System.Action OnChangeLanguage;


		private void Awake(){
			dropdown.options.Clear();

			foreach (var graphicQuality in graphicQualities) {
				var tmpDropdownOption = new TMP_Dropdown.OptionData(TranslationUtil.GetTermTranslationSafe("UI_Settings_Graphics_" + graphicQuality.ToString()));
				dropdown.options.Add(tmpDropdownOption);
			}
			UISettings.SetVisibleButton(currentIndexGraphic, maxNumberGraphic, left, right);
		}

		private void Start() {
			SettingDropDownList();
		}

		private void OnEnable() {
			dropdown.onValueChanged.AddListener(SetGraphicsIndex);
			left.onClick.AddListener(Previous);
			right.onClick.AddListener(Next);

			// Removing first keeps one handler per instance however often it is enabled; the
			// handler is never removed in OnDisable, only in OnDestroy.
			OnChangeLanguage -= SetValueDropdown;
			OnChangeLanguage += SetValueDropdown;
		}

		private void OnDestroy() {
			OnChangeLanguage -= SetValueDropdown;
		}

		private void OnDisable() {
			dropdown.onValueChanged.RemoveListener(SetGraphicsIndex);
			left.onClick.RemoveListener(Previous);
			right.onClick.RemoveListener(Next);
		}

		private void SetValueDropdown() {
			dropdown.options.Clear();
			
			foreach (var graphicQuality in graphicQualities) {
				var tmpDropdownOption = new TMP_Dropdown.OptionData(TranslationUtil.GetTermTranslationSafe("UI_Settings_Graphics_" + graphicQuality.ToString()));
				dropdown.options.Add(tmpDropdownOption);
			}
			
			SettingDropDownList();
		}

		private void SettingDropDownList() {
			var graphics = PlayerPrefs.GetInt("Graphics");
			for (int i = 0; i < graphicQualities.Count; i++) {
				if (graphicQualities[i] == (GraphicQuality)graphics) {
					// The caption gets a Localize term instead of plain text, so it is translated
					// again by itself when the language changes.
					var local = dropdown.captionText.GetComponent<Localize>();
					var term = "UI_Settings_Graphics_" + graphicQualities[i].ToString();
					local.SetTerm(term);
					// Set without notify, so selecting the saved entry does not apply and save it
					// again through SetGraphicsIndex.
					dropdown.SetValueWithoutNotify(i);
					break;
				}
			}
		}

		public static void LoadSaveGraphics() {

			if (!graphicQualities.Any()) {
				graphicQualities = System.Enum.GetValues(typeof(GraphicQuality)).Cast<GraphicQuality>().ToList();
				maxNumberGraphic = graphicQualities.Count;
			}

			SetGraphics();
		}

		private static void SetGraphics() {
			if (PlayerPrefs.HasKey("Graphics")) {
				var id = PlayerPrefs.GetInt("Graphics");

				for (int i = 0; i < graphicQualities.Count; i++) {
					if (id == (int)graphicQualities[i]) {
						currentIndexGraphic = i;
						SetGraphics(graphicQualities[i]);
						return;
					}
				}

			}

			// Reached when the key is missing or the saved value matches no list entry; falls back
			// to High and writes it back.
			currentIndexGraphic = 3;
			var graphicQuality = GraphicQuality.High;
			PlayerPrefs.SetInt("Graphics", (int)graphicQuality);
			SetGraphics(graphicQuality);
		}

		private static void SetGraphics(GraphicQuality quality) {
			// With a TAGameManager in the scene the change goes through it; otherwise the enum's
			// integer is used directly as the Unity quality level index.
			var gameManager = FindObjectOfType<TAGameManager>();

			if (gameManager) {
				gameManager.SetGraphicQuality(quality, true);
			} else {
				QualitySettings.SetQualityLevel((int)quality);
			}
		}

		private void SetGraphicsIndex(int index) {
			var graphicQuality = graphicQualities[index];

			currentIndexGraphic = index;
			UISettings.SetVisibleButton(currentIndexGraphic, maxNumberGraphic, left, right);

			SetGraphics(graphicQuality);
			PlayerPrefs.SetInt("Graphics", (int)graphicQuality);
		}

		public void Next() {

			if (currentIndexGraphic < maxNumberGraphic - 1) {
				currentIndexGraphic++;
				SetGraphicsIndex(currentIndexGraphic);
				// The dropdown is updated silently because SetGraphicsIndex has already applied
				// and saved the choice.
				dropdown.SetValueWithoutNotify(currentIndexGraphic);
				SoundManager.Instance.PlayUISound(GameSoundID.MENU_SETTINGS_SLIDER);
			}
		}

		public void Previous() {

			if (currentIndexGraphic > 0) {
				currentIndexGraphic--;
				SetGraphicsIndex(currentIndexGraphic);
				dropdown.SetValueWithoutNotify(currentIndexGraphic);
				SoundManager.Instance.PlayUISound(GameSoundID.MENU_SETTINGS_SLIDER);
			}
		}

		/// <summary>
		/// Opens the dropdown only when no other element holds control and this row's sibling index
		/// is the selected one, and then claims control.
		/// </summary>
		public void Action(int indexItem) {
			var controller = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
			if (controller.IsControlElement == false && transform.GetSiblingIndex() == indexItem) {
				controller.IsControlElement = true;
				dropdown.OnSubmit(null);
			}
		}
	}
}
