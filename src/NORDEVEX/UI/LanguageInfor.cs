/*
 * Serializable language ID with its fixed font size and line spacing.
 */
using System;
using UnityEngine;

namespace NORDEVEX.UI
{
    [Serializable]
    public struct LanguageInfor
    {
        public Language id;
        public float fixedFontSize;
        public float fixedLineSpace;
    }
}
