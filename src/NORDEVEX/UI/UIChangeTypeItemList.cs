/*
 * Keeps a group of category buttons in step: the button whose Type matches the given enum value
 * gets the selected color and hover, and every other button gets the unselected color with hover
 * off.
 */
using System;
using System.Collections.Generic;
using NORDEVEX;
using UnityEngine;

namespace NORDEVEX.UI
{
	public class UIChangeTypeItemList : MonoBehaviour
	{
		[SerializeField] protected List<UIButtonTypeItemList> _listButton;
		[SerializeField] protected Color colorUnSelect;
		[SerializeField] protected Color colorSelect;

		protected void UnselectAllButtons()
		{
			foreach (UIButtonTypeItemList button in _listButton)
			{
				button.SelectButton(colorUnSelect);
			}
		}

		public void UpdateSelectedButton<T>(T type) where T : Enum
		{
			if (_listButton.Count <= 0)
			{
				return;
			}
			foreach (UIButtonTypeItemList button in _listButton)
			{
				// The enum is unboxed to int, so its underlying type must be int or the cast
				// throws; each button's HoverButton call raises its OnHovered, and the matching
				// button also plays a hover sound.
				if (button.Type == (int) (object) type)
				{
					button.SelectButton(colorSelect);
					button.HoverButton(true);
				}
				else
				{
					button.SelectButton(colorUnSelect);
					button.HoverButton(false);
				}
			}
		}

		public void HideHoverAllButton()
		{
			if (_listButton.Count <= 0)
			{
				return;
			}
			foreach (UIButtonTypeItemList button in _listButton)
			{
				button.HoverButton(false);
			}
		}

		public UIButtonTypeItemList GetButton<T>(T type) where T : Enum
		{
			// Returns null when no button matches.
			return _listButton.Find(btn => btn.Type == (int) (object) type);
		}
	}
}
