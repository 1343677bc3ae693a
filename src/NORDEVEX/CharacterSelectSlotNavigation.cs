/*
 * Stores the neighbouring slots of one character select slot and returns the neighbour that
 * matches a grid direction.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NORDEVEX
{
	[Serializable]
	public class CharacterSelectSlotNavigation
	{
		public CharacterSelectSlot slotData;

		public CharacterSelectSlot left;

		public CharacterSelectSlot right;

		public CharacterSelectSlot up;

		public CharacterSelectSlot down;

		/// <summary>
		/// X is checked before y, so (1,1) gives right if it is set and otherwise up. An unset
		/// neighbour falls through to the next check.
		/// </summary>
		public bool TryGetSlotNavigation(Vector2Int vector2, out CharacterSelectSlot slotNavigation)
		{
			bool result = false;
			slotNavigation = null;
			if (vector2.x < 0 && (bool)left)
			{
				slotNavigation = left;
				result = true;
			}
			else if (vector2.x > 0 && (bool)right)
			{
				slotNavigation = right;
				result = true;
			}
			else if (vector2.y > 0 && (bool)up)
			{
				slotNavigation = up;
				result = true;
			}
			else if (vector2.y < 0 && (bool)down)
			{
				slotNavigation = down;
				result = true;
			}
			// This is false, with a null slot, for (0,0) or when no matching neighbour is set.
			return result;
		}
	}
}
