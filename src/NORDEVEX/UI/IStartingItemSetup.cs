/*
 * Interface exposing the current item data and illustration, a Setup call that takes the next
 * index, and an OnSetup event.
 */
using System;
using FlexFramework.Excel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public interface IStartingItemSetup
    {
        InventoryItemData CurrentData { get; }
        IllustrationItem IllustrationItem { get; }
        void Setup(int nextIndex);
        event Action OnSetup;
    }
}
