/*
 * Turns the frame rate cap on and off with a toggle and keeps the LimitFPS slider and VSync rows
 * visible to match. The cap state lives in the static fields of UISettingsLimitFPS and is stored
 * as DataFPS JSON under "FrameRateCap". LoadSaveFrameRateCap restores that state or writes a
 * default.
 */
using NORDEVEX;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
	public class UISettingsFrameRateCap : MonoBehaviour, IUISettingsToggleController
	{
		[SerializeField]
		private Toggle toglle;
		[SerializeField]
		private UISettingsVSync vSync;
		[SerializeField]
		private UISettingsLimitFPS limitFPS;
		private IUISettingsController _uiSettingsController;


		private void Awake() {
			limitFPS.SetVisible();
			vSync.SetVisible();
			toglle.isOn = UISettingsLimitFPS.enable;
			_uiSettingsController = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
		}

		private void OnEnable() {
			toglle.onValueChanged.AddListener(SetFrameRateCap);
		}

		private void OnDisable() {
			toglle.onValueChanged.RemoveListener(SetFrameRateCap);
		}

		private void SetFrameRateCap(bool isOn) {
			UISettingsLimitFPS.enable = isOn;

			var data = new DataFPS(isOn, UISettingsLimitFPS.value);

			limitFPS.UpdateFPS(UISettingsLimitFPS.value);
			SoundManager.Instance.PlayUISound(GameSoundID.MENU_SETTINGS_SLIDER);
			vSync.SetVisible();
			limitFPS.SetVisible();
			// Runs after both rows have updated their visibility, so the tab's items are refreshed
			// against the rows now shown or hidden.
			_uiSettingsController.UpdateCurrentItemsInTab();

			Application.targetFrameRate = isOn ? UISettingsLimitFPS.value : -1;
			
			var saveData = JsonUtility.ToJson(data);
			// This save comes after UpdateFPS, which stores enable as true, so the stored flag
			// ends up matching isOn.
			PlayerPrefs.SetString("FrameRateCap", saveData);
		}

		public static void LoadSaveFrameRateCap() {

			if (PlayerPrefs.HasKey("FrameRateCap")) {

				var dataSave = PlayerPrefs.GetString("FrameRateCap");
				var data = JsonUtility.FromJson<DataFPS>(dataSave);
				UISettingsLimitFPS.enable = data.enable;
				// A saved cap that is off resets the shared value to 120. A first run instead
				// stores the default 60 with the cap off. Both give a target of -1.
				UISettingsLimitFPS.value = data.enable ? data.value : 120;
				Application.targetFrameRate = data.enable ? data.value : -1;
			} else {
				var data = new DataFPS(false, 60);
				Application.targetFrameRate = data.enable ? data.value : -1;
				var saveData = JsonUtility.ToJson(data);
				UISettingsLimitFPS.enable = data.enable;
				UISettingsLimitFPS.value = data.value;
				PlayerPrefs.SetString("FrameRateCap", saveData);
			}
		}

		public void Next() {
			if (!toglle.isOn) {
				toglle.isOn = true;
			}
		}

		public void Previous() {
			if (toglle.isOn) {
				toglle.isOn = false;
			}
		}

		public void Action(int indexItem) {
			toglle.isOn = !toglle.isOn;
		}
	}

	public class DataFPS
	{
		public bool enable;
		public int value;

		public DataFPS(bool enable, int value) {
			this.enable = enable;
			// Keeps the value within 20..120: 150 becomes 120 and 10 becomes 20.
			this.value = Mathf.Clamp(value, 20, 120);
		}
	}
}
