/*
 * Asset, created from the Database menu, that pairs each tooltip line style with the prefab used
 * to draw it. It also holds the text colors for tooltip stat labels, values, bonuses and
 * descriptions, and the stat panel colors, including a separate color for negative values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    [CreateAssetMenu(menuName = "Database/UITooltipStyleManifest")]
    public class UITooltipStyleManifest : ScriptableObject
    {

        [Serializable]
        public class StyleInfo
        {
            public UILineStyle lineStyle;
            public GameObject linePrefab;
        }

        public List<StyleInfo> styleInfos;

        [Header("Color Configuration")]
        public Color colorTextStatLabel = Color.gray;
        public Color colorTextStatValue = Color.white;
        public Color colorTextStatBonus = Color.green;
        public Color colorTextDescriptionDefault = Color.yellow;

        [Header("Panel Color Configuration")]
        public Color colorPanelTextStatColor = Color.gray;
        public Color colorPanelTextStatValue = Color.green;
        public Color colorPanelTextStatValueNegative = Color.red;
    }
}
