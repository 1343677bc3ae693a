/*
 * Shows and edits the frame rate cap value with a slider and an "N FPS" label. The cap state and
 * value live in the static enable and value fields, which UISettingsFrameRateCap loads and
 * toggles, and this row hides itself whenever the cap is off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
	public class UISettingsLimitFPS : MonoBehaviour, IUISettingsToggleController
	{
		[SerializeField]
		private Slider slider;
		[SerializeField]
		private TextMeshProUGUI valueFPS;
		[SerializeField, Range(0, 5)]
		private float offset = 1.0f;

		public static bool enable;
		public static int value;

		private void Awake() {
			slider.onValueChanged.AddListener(UpdateFPS);
		}

		private void OnEnable() {
			// Refreshes the label and slider from the shared value each time the row appears,
			// silently so nothing is saved.
			UpdateSlider(value);
			slider.SetValueWithoutNotify(value);
		}
		
		private void OnDestroy() {
			slider.onValueChanged.RemoveListener(UpdateFPS);
		}

		public void UpdateSlider(float newValue) {
			valueFPS.text = (int)newValue + " FPS";
		}

		public void SetVisible() {
			if (enable) {
				Show();
			} else {
				Hide();
			}
		}

		public void UpdateFPS(float newValue) {
			UpdateSlider(newValue);
			value = (int)newValue;
			// -1 returns the frame rate to the platform default while the cap is disabled.
			Application.targetFrameRate = enable ? value : -1;

			var data = new DataFPS(true, value);
			var saveData = JsonUtility.ToJson(data);
			PlayerPrefs.SetString("FrameRateCap", saveData);
			
			SetVisible();
		}

		public void Show() {
			gameObject.SetActive(true);
		}

		public void Hide() {
			gameObject.SetActive(false);
		}
		
		public void Next() {
			// Assigning slider.value fires onValueChanged, so UpdateFPS applies and saves the
			// result.
			slider.value += offset;
		}

		public void Previous() {
			slider.value -= offset;
		}

		public void Action(int indexItem) {
			
		}
	}
}
