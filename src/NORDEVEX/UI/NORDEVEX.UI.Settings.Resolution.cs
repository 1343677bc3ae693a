/*
 * Offers the screen resolutions that match the current screen's mode in a dropdown with stepping
 * buttons, applies the choice with Screen.SetResolution, and keeps it as JSON in PlayerPrefs under
 * "ScreenRes" plus the mode name. The static LoadSaveResolution builds the filtered lists once,
 * then restores the saved resolution; with nothing saved it adopts the current resolution if
 * listed, or else the last listed one, and saves it. Instances build their options from those
 * static lists in Awake, so that call has to come first. The lists, index and count are shared by
 * all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
	public class UISettingsResolution : MonoBehaviour, IUISettingsToggleController
	{
		[SerializeField]
		private TMP_Dropdown dropdown;
		[SerializeField]
		private Button left;
		[SerializeField]
		private Button right;

		private static ResolutionMode curResolutionMode;
		private static List<string> resolutionsText = new List<string>();
		/// <summary>
		/// Parallel to resolutionsText: entry i of each describes the same resolution, and every
		/// removal takes both.
		/// </summary>
		private static List<Resolution> filteredResolution = new List<Resolution>();
		private static int currentIndexResolution;
		private static int maxNumberResolution;

		private void Awake() {
			dropdown.options.Clear();
			foreach (var resolutionText in resolutionsText) {
				var tmpDropdownOption = new TMP_Dropdown.OptionData(resolutionText);
				dropdown.options.Add(tmpDropdownOption);
			}
			UISettings.SetVisibleButton(currentIndexResolution, maxNumberResolution, left, right);

		}

		private void Start() {
			SettingDropDownList();
		}

		private void OnEnable() {
			dropdown.onValueChanged.AddListener(SetResolutionIndex);
			left.onClick.AddListener(Previous);
			right.onClick.AddListener(Next);
		}

		private void OnDisable() {
			dropdown.onValueChanged.RemoveListener(SetResolutionIndex);
			left.onClick.RemoveListener(Previous);
			right.onClick.RemoveListener(Next);
		}

		private void SettingDropDownList() {
			var json = PlayerPrefs.GetString("ScreenRes" + curResolutionMode.ToString());
			var screenRes = JsonUtility.FromJson<ScreenshotResolution>(json);
			var curResText = screenRes.ToString();
			for (int i = 0; i < resolutionsText.Count; i++) {
				if (resolutionsText[i] == curResText) {
					
					dropdown.SetValueWithoutNotify(i);
					return;
				}
			}

			// No entry matched the saved label, so the last entry is shown as selected.
			var lastIndex = filteredResolution.Count - 1;
			dropdown.SetValueWithoutNotify(lastIndex);
		}

		public static void LoadSaveResolution() {
			FilteredResolution();
			if (PlayerPrefs.HasKey("ScreenRes" + curResolutionMode.ToString())) {
				var json = PlayerPrefs.GetString("ScreenRes" + curResolutionMode.ToString());
				var screenRes = JsonUtility.FromJson<ScreenshotResolution>(json);

				Screen.SetResolution(screenRes.m_Width, screenRes.m_Height, Screen.fullScreen, screenRes.m_refreshRate);

				var currentResText = screenRes.ToString();

				// If the saved size is not listed, it is still applied, but currentIndexResolution
				// keeps its previous value.
				for (int i = 0; i < resolutionsText.Count; i++) {
					if (currentResText == resolutionsText[i].ToString()) {
						currentIndexResolution = i;
						return;
					}
				}
			} else {
				var curRes = Screen.currentResolution;
				var curResText = ToResText(curRes);
				for (int i = 0; i < resolutionsText.Count; i++) {
					if (resolutionsText[i] == curResText) {

						var screenRes = new ScreenshotResolution(curRes);
						var saveData = JsonUtility.ToJson(screenRes);

						Screen.SetResolution(curRes.width, curRes.height, Screen.fullScreen, curRes.refreshRate);
						PlayerPrefs.SetString("ScreenRes" + curResolutionMode.ToString(), saveData);

						currentIndexResolution = i;
						return;
					}
				}

				//Set Max Resolution
				var lastIndex = filteredResolution.Count - 1;
				// Neither a saved value nor the current resolution is listed, so the last filtered
				// entry is applied and saved.
				var maxResRate = filteredResolution[lastIndex];
				currentIndexResolution = lastIndex;

				var newScreenRes = new ScreenshotResolution(maxResRate);
				var newSaveData = JsonUtility.ToJson(newScreenRes);

				PlayerPrefs.SetString("ScreenRes" + curResolutionMode.ToString(), newSaveData);
				Screen.SetResolution(maxResRate.width, maxResRate.height, Screen.fullScreen, maxResRate.refreshRate);
			}
		}

		private static void FilteredResolution() {
			// The lists are built once per run; later calls return at once.
			if (resolutionsText.Any()) return;
			
			var resolutions = Screen.resolutions;
			var curResMode = ResolutionUtility.GetResolutionMode(new ScreenshotResolution(Screen.width, Screen.height));
			foreach (var res in resolutions) {
				// Keeps modes wider than 800 pixels whose ResolutionUtility mode equals that of
				// the current window size.
				if (res.width > 800 && ResolutionUtility.GetResolutionMode(new ScreenshotResolution(res)) == curResMode) {
					var resText = ToResText(res);
					filteredResolution.Add(res);
					resolutionsText.Add(resText);
				}
			}

			for (int i = 0; i < filteredResolution.Count - 1; i++) {
				var deltaWidth = filteredResolution[i + 1].width - filteredResolution[i].width;
				// Neighbours less than 10 pixels apart in both width and height count as
				// duplicates; negative deltas, where the next entry is smaller, also pass. The
				// earlier entry is dropped and i steps back so the survivor is compared with its
				// new neighbour. For example, 1920x1080@60 followed by 1920x1080@144 leaves only
				// the 144 entry.
				if (deltaWidth < 10) {
					var deltaHeight = filteredResolution[i + 1].height - filteredResolution[i].height;
					if (deltaHeight < 10) {
						filteredResolution.RemoveAt(i);
						resolutionsText.RemoveAt(i);
						i--;
					}
				}
			}

			// Counted after deduplication, so Next stops at the last remaining entry.
			maxNumberResolution = resolutionsText.Count;
		}

		/// <summary>
		/// The refresh rate is left out of the label, so entries that differ only in rate share one
		/// text.
		/// </summary>
		public static string ToResText(Resolution resolution) => $"{resolution.width}x{resolution.height}";

		private void SetResolutionIndex(int index) {
			var resolution = filteredResolution[index];

			currentIndexResolution = index;
			UISettings.SetVisibleButton(currentIndexResolution, maxNumberResolution, left, right);
			// Keeps the current full-screen state; only the size and refresh rate change.
			Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen, resolution.refreshRate);

			var screenRes = new ScreenshotResolution(resolution);
			var saveData = JsonUtility.ToJson(screenRes);

			PlayerPrefs.SetString("ScreenRes" + curResolutionMode.ToString(), saveData);
		}

		public void SetResolutionFullScreen() {

		}

		public void SetResolutionWindowed() {

		}

		public void Next() {

			if (currentIndexResolution < maxNumberResolution - 1) {
				currentIndexResolution++;
				SetResolutionIndex(currentIndexResolution);
				dropdown.SetValueWithoutNotify(currentIndexResolution);
				SoundManager.Instance.PlayUISound(GameSoundID.MENU_SETTINGS_SLIDER);
			}
		}

		public void Previous() {

			if (currentIndexResolution > 0) {
				currentIndexResolution--;
				SetResolutionIndex(currentIndexResolution);
				dropdown.SetValueWithoutNotify(currentIndexResolution);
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
