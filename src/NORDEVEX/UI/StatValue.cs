using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One row of the stat panel: the stat's name and value (with a limit for current health),
    /// a highlight that fades in while the row is selected, and a flicker when the stat changes.
    /// Hovering the row shows its description through the panel's description manager.
    /// </summary>
    public class StatValue : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI textName;
        [SerializeField] private TextMeshProUGUI textValue;
        [SerializeField] private Graphic selectableHighlight;
        [SerializeField] private float fadeDuration = 0.2f;

        private string _id;
        private object _value;
        private float _limit = -1f;
        private PowerUpStatID _powerUpStatID;
        private bool _hasOneDescription;
        private UIDescriptionStatManager _manager;
        private Tween _flickerTween;
        private Tween _fadeTween;

        /// <summary>
        /// The stat field this row shows, for example "armor".
        /// </summary>
        public string _ID => _id;
        public object Value => _value;
        public PowerUpStatID PowerUpStatID => _powerUpStatID;
        public bool HasOneDescription => _hasOneDescription;

        public void InitStatValue(string id, object value, PowerUpStatID powerUpStatID, UIDescriptionStatManager manager,
            bool hasOneDescription)
        {
            _id = id;
            _value = value;
            _powerUpStatID = powerUpStatID;
            _manager = manager;
            _hasOneDescription = hasOneDescription;
            _limit = -1f;
            if (selectableHighlight)
            {
                var color = selectableHighlight.color;
                color.a = 0f;
                selectableHighlight.color = color;
            }
        }

        /// <summary>
        /// Writes the translated stat name and the value.
        /// </summary>
        public void SetText()
        {
            if (textName)
            {
                textName.text = I2TermsUtility.GetCharacterStat(_id).GetTermTranslationSafe();
            }

            RefreshValueText();
        }

        public void UpdateValue(float value)
        {
            _value = value;
            RefreshValueText();
        }

        /// <summary>
        /// Shows the value as "value / limit"; used by the current-health row.
        /// </summary>
        public void UpdateLimit(float limit)
        {
            _limit = limit;
            RefreshValueText();
        }

        /// <summary>
        /// Flashes the value text from the flash colour back to the default colour, loopTime times.
        /// </summary>
        public void SetFlicker(float duration, int loopTime, LoopType loopType, Ease ease, Color defaultColor, Color flashColor)
        {
            if (!textValue)
            {
                return;
            }

            _flickerTween?.Kill();
            textValue.color = flashColor;
            _flickerTween = textValue.DOColor(defaultColor, duration)
                .SetEase(ease)
                .SetLoops(Mathf.Max(1, loopTime), loopType)
                .OnComplete(() => textValue.color = defaultColor);
        }

        /// <summary>
        /// Fades the selection highlight to the alpha (1 selected, 0 not).
        /// </summary>
        public void TweenFadeSelectable(float alpha)
        {
            if (!selectableHighlight)
            {
                return;
            }

            _fadeTween?.Kill();
            _fadeTween = selectableHighlight.DOFade(alpha, fadeDuration);
        }

        /// <summary>
        /// The value rounded to a whole number; 0 for anything that is not a number.
        /// </summary>
        public int ObjectToInt(object value)
        {
            try
            {
                return Mathf.RoundToInt(Convert.ToSingle(value));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_manager == null)
            {
                return;
            }

            var rectTransform = GetComponent<RectTransform>();
            _manager.ShowDes(this, rectTransform ? rectTransform.anchoredPosition.y : 0f);
            TweenFadeSelectable(1f);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_manager == null)
            {
                return;
            }

            _manager.HideDes();
            TweenFadeSelectable(0f);
        }

        private void RefreshValueText()
        {
            if (!textValue)
            {
                return;
            }

            var text = FormatValue(_value);
            textValue.text = _limit >= 0f ? $"{text} / {Mathf.Floor(_limit)}" : text;
        }

        private static string FormatValue(object value)
        {
            switch (value)
            {
                case float f:
                    return (Mathf.Round(f * 100f) / 100f).ToString();
                case double d:
                    return Math.Round(d, 2).ToString();
                case null:
                    return "";
                default:
                    return value.ToString();
            }
        }

        private void OnDestroy()
        {
            _flickerTween?.Kill();
            _fadeTween?.Kill();
        }
    }
}
