/*
 * Sets the damage-number scale with a slider that works in percent of the range from
 * maxMinDamageNumberScale.x to .y, while the FloatVariable holds the actual scale. FloatToPercent
 * and PercentToFloat convert linearly between the two. The label shows the scale itself as a
 * percentage, not the slider position. Next and Previous step the slider by offset, and the change
 * flows through onValueChanged.
 */
using System;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISettingsDamageNumberScale : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField] private Slider slider;
        [SerializeField] private TextMeshProUGUI percentage;

        [SerializeField] private FloatVariable _damageNumberScale;
        [SerializeField, Range(0, 5)] private float offset = 1;

        /// <summary>
        /// x is the scale at slider 0 and y the scale at slider 100; with (0.5, 2), slider 0 gives
        /// 0.5 and slider 100 gives 2.
        /// </summary>
        [SerializeField] private Vector2 maxMinDamageNumberScale = new Vector2(.5f, 2);

        private static float currentValue;

        private void Awake()
        {
            var value = FloatToPercent(_damageNumberScale.Value);
            // The label uses the stored scale directly, so a scale of 1.25 reads "125%" while the
            // slider sits at 50.
            percentage.text = (_damageNumberScale.Value * 100).ToString("F0") + "%";
            slider.value = value;
            // Called directly because the listener is added only in OnEnable, after Awake.
            UpdateDamageNumberScale(value);
        }

        private void OnEnable()
        {
            slider.onValueChanged.AddListener(UpdateDamageNumberScale);
        }

        private void OnDisable()
        {
            slider.onValueChanged.RemoveListener(UpdateDamageNumberScale);
        }

        private void UpdateDamageNumberScale(float value)
        {
            percentage.text = (PercentToFloat(value) * 100f).ToString("F0") + "%";
            _damageNumberScale.Value = PercentToFloat(value);
        }

        public void Next()
        {
            slider.value += offset;
        }

        public void Previous()
        {
            slider.value -= offset;
        }

        public void Action(int indexItem)
        {
        }

        float FloatToPercent(float value)
        {
            var xValue = maxMinDamageNumberScale.x;
            var yValue = maxMinDamageNumberScale.y;

            // With x 0.5 and y 2, a scale of 1.25 gives (0.75 / 1.5) * 100 = 50. Equal x and y
            // make the divisor zero.
            return ((value - xValue) / (yValue - xValue)) * 100f;
        }

        float PercentToFloat(float value)
        {
            var xValue = maxMinDamageNumberScale.x;
            var yValue = maxMinDamageNumberScale.y;

            // The inverse: slider 50 gives 0.5 * 1.5 + 0.5 = 1.25.
            return (value / 100f) * (yValue - xValue) + xValue;
        }
    }
}
