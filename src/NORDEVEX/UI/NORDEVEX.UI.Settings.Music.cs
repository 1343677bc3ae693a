/*
 * Binds a 0–100 slider and a percentage label to the MusicManager volume, which is kept as 0–1.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
	public class UISettingsMusic : MonoBehaviour, IUISettingsToggleController
	{
		[SerializeField]
		private Slider slider;
		[SerializeField]
		private TextMeshProUGUI percentage;
		[SerializeField, Range(0, 5)]
		private float offset = 1.0f;


		private void Awake() {
			var percentageValue = MusicManager.Instance.Volume * 100f;
			percentage.text = Mathf.CeilToInt(percentageValue) + "%";
			slider.value = percentageValue;
			// The listener is added only in OnEnable, so label and volume are set here directly; a
			// volume of 0.256 gives 25.6 and shows "26%" because of the ceiling.
			UpdateSound(percentageValue);
			
		}

		private void OnEnable() {
			slider.onValueChanged.AddListener(UpdateSound);
		}
		
		private void OnDisable() {
			slider.onValueChanged.RemoveListener(UpdateSound);
		}

		private void UpdateSound(float value) {
			percentage.text = Mathf.CeilToInt(value) + "%";
			MusicManager.Instance.Volume = value / 100.0f;
		}

		public void Next() {
			// Assigning slider.value fires onValueChanged, which runs UpdateSound.
			slider.value += offset;
		}

		public void Previous() {
			slider.value -= offset;
		}

		public void Action(int indexItem) {
			
		}
	}
}
