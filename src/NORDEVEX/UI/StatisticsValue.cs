/*
 * Builds statistic rows for the UI. StatisticsValue shows a localized name and a value and
 * animates into view, and UILine and UIButon hold line and button settings. FormatLineStat
 * compares a current stat with its base value, decides whether the change is a buff or a debuff,
 * and renders both values as colored rich text.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;

namespace NORDEVEX.UI
{
	public class StatisticsValue : MonoBehaviour
	{
		public StatisticsType Type
        {
            set
            {
				type = value;
            }
            get
            {
				return type;
            }
		}

		public void SetName(string key)
		{
			// The localize component receives the term, and the label is also filled at once with
			// the translation from TranslationUtil.
			this.i2.SetTerm(key);
			string termTranslationSafe = TranslationUtil.GetTermTranslationSafe(key);
			nameValue.text = termTranslationSafe;
		}

		public void SetValue(string _value)
		{
			// Difficulty swaps the font and adds offsetHeight to rectValue once, so repeated
			// calls keep it at a single offsetHeight.
			if (type == StatisticsType.Difficulty)
            {
				value.font = diffFont;
				if (!offsetApplied)
				{
					rectValue.anchoredPosition += new Vector2(0, offsetHeight);
					offsetApplied = true;
				}
			}

			this.value.text = _value;
        }
		
		public Tween Show(float duration, Ease ease, float duration2, Ease ease2)
		{
			// The fade and the slide are joined so they run together. The container first snaps to
			// x = -250 and then slides to 0 over duration2, while alpha goes to 1 over duration.
			Tween t1 = DOTweenModuleUI.DOFade(canvasGroup, 1f, duration).SetEase(ease);
			Sequence sequence = DOTween.Sequence();
			sequence.Append(t1);
			container.anchoredPosition = new Vector2(-250, container.anchoredPosition.y);
			sequence.Join(DOTweenModuleUI.DOAnchorPosX(container, 0, duration2).SetEase(ease2));
			return sequence;
		}

		public void Hide()
		{
			// Sets alpha directly without a tween, so a later Show fades in from 0.
			this.canvasGroup.alpha = 0f;
		}

		[SerializeField]
		private TextMeshProUGUI nameValue;

		[SerializeField]
		private TextMeshProUGUI value;

		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private I2.Loc.Localize i2;

		[SerializeField]
		private RectTransform container;

		[SerializeField]
		private RectTransform rectValue;

		[Header("Difficulty custom")]
		[SerializeField]
		private TMP_FontAsset diffFont;

		[SerializeField] 
		private float offsetHeight;
		
		private StatisticsType type;

		private bool offsetApplied;
	}

	public class UILine
	{
		public string left;
		public string right;
		public RectOffset padding;
		public UILineStyle lineStyle;
    }

	public class UIButon
	{
		public string text;
		public RectOffset padding;
		public UIButtonStyle style;
		public CallbackFun callbackFun;

	}

	public class FormatLineStat
    {
		public FormatLineStat(float _realStatValue, float _originalStatValue, string _prefix, NORDEVEX.WeaponStatFormat _weaponStatFormat)
		{
			realStatValue = _realStatValue;
			originalStatValue = _originalStatValue;
			prefix = _prefix;
			weaponStatFormat = _weaponStatFormat;
			float subResult = realStatValue - originalStatValue;
			// A bonus needs both a different formatted text and a difference of at least 0.01
			// after rounding to two decimals. For example, with an IntNumeric format, 12 against
			// 10 with prefix "%" gives the strings "12" and "10" and a difference of 2, so isBonus
			// is true and the stat is a BUFF.
			if (FormatString(realStatValue) != FormatString(originalStatValue) && Math.Abs(Math.Round(subResult, 2)) >= 0.01)
            {
				isBonus = true;
				// With prefix "s" (a time) a lower value is a buff, and with any other prefix a lower
				// value is a debuff. For example, 8 against 10 with "s" gives BUFF.
				if (subResult < 0)
                {
					reviewBonusStat = _prefix == "s" ? ReviewBonusStat.BUFF : ReviewBonusStat.DEBUFF;
				}
                else
                {
					reviewBonusStat = _prefix == "s" ? ReviewBonusStat.DEBUFF : ReviewBonusStat.BUFF;
				}
			}
            else
            {
				isBonus = false;
				reviewBonusStat = ReviewBonusStat.None;
			}
		}

		/// <summary>
		/// Output is "real | original", with each part wrapped in a color tag whose hex comes from
		/// RGUtility.ColorToHex. When isReplace is set, the placeholders "{0}" and "{1}" are
		/// inserted before the prefix in each part.
		/// </summary>
		public string ToString(Color realColor, Color originalColor, bool isReplace = false)
        {
			return "<color=#" + RGUtility.ColorToHex(realColor) + ">" + FormatString(realStatValue) + (isReplace ? "{0}" : "")  + prefix
			   + "</color> | <color=#" + RGUtility.ColorToHex(originalColor) + ">"+FormatString(originalStatValue) + (isReplace ? "{1}" : "") + prefix + "</color>";
		}

		public string ToString(Color originalColor, bool isReplace = false)
		{
			return "<color=#" + RGUtility.ColorToHex(originalColor) + ">" + FormatString(originalStatValue) + (isReplace ? "{1}" : "") + prefix + "</color>";
		}

		private string FormatString(float value)
        {
			// IntNumeric values are shown rounded with no decimals, and all other types are
			// formatted by the WeaponStatFormat itself.
			if (weaponStatFormat.type == NORDEVEX.WeaponStatType.IntNumeric)
			{
				return value.ToString("F0");
			}
			return weaponStatFormat.GetStringValueWeaponStat(value);
		}

		public float realStatValue;

		public float originalStatValue;

		public string prefix;

		public ReviewBonusStat reviewBonusStat;

		public bool isBonus;

		public NORDEVEX.WeaponStatFormat weaponStatFormat;


	}
}
