/*
 * Adjusts brightness with a slider, or hides itself when BrightnessManager reports IsBrightness as
 * false. The slider works in percent, while the FloatVariable holds value / 100 * maxBrightness;
 * with maxBrightness 2, a slider at 50 stores 1. Next and Previous step the slider by offset, and
 * each change reaches UpdateBrightness through onValueChanged.
 */
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISettingsBrightness : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField] private Slider slider;
        [SerializeField] private TextMeshProUGUI percentage;

        [SerializeField] private FloatVariable _brightness;

        [SerializeField, Range(0, 5)] private float offset = 1;

        [SerializeField] private float maxBrightness = 2;

        private void Awake()
        {
            if (!BrightnessManager.Instance.IsBrightness)
            {
                // Deactivating in Awake means OnEnable does not run, so no slider listener is
                // added.
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            // This is the inverse mapping: a stored 1.5 with maxBrightness 2 gives 75. CeilToInt
            // rounds up, so 74.2 shows "75%".
            var value = _brightness.Value / maxBrightness * 100f;
            percentage.text = Mathf.CeilToInt(value).ToString() + "%";
            slider.value = value;
            // Called directly because the listener is added only in OnEnable, after Awake, so the
            // slider assignment above did not trigger it.
            UpdateBrightness(value);
        }

        private void OnEnable()
        {
            slider.onValueChanged.AddListener(UpdateBrightness);
        }

        private void OnDisable()
        {
            slider.onValueChanged.RemoveListener(UpdateBrightness);
        }

        private void UpdateBrightness(float value)
        {
            percentage.text = Mathf.CeilToInt(value).ToString() + "%";
            _brightness.Value = value / 100f * maxBrightness;
        }

        public void Next()
        {
            // The Slider clamps to its own min and max, so steps past either end stop at the
            // limit.
            slider.value += offset;
        }

        public void Previous()
        {
            slider.value -= offset;
        }

        public void Action(int indexItem)
        {
        }
    }
}
