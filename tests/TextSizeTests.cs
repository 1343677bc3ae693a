/*
 * Checks that the text size fixer applies a language's fixed font size and line spacing to a
 * TextMeshPro label beneath it. The fixer sits on a panel built during a scene load, with a single
 * entry for Simplified Chinese, and that language is made current before the load runs. The
 * asserts then expect the label to carry that entry's 30 point size and -5 line spacing.
 */
using System.Collections.Generic;
using I2.Loc;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TextSizeTests : EngineTest
    {
        [Fact]
        public void FixTextSizeAppliesTheCurrentLanguagesFontSizeAndLineSpacing()
        {
            var source = new LanguageSourceData();
            source.languages.AddRange(new[] { "English", "Simplified Chinese" });
            // The source lists both languages so that Simplified Chinese can be made the current
            // language.
            LocalizationManager.AddSource(source);
            LocalizationManager.CurrentLanguage = "Simplified Chinese";
            TextMeshProUGUI text = null;
            EngineLoop.Load(() =>
            {
                var panel = new GameObject("Panel");
                var fix = panel.AddComponent<UIFixTextSize>();
                Set(fix, "isTextMeshProGUI", true);
                Set(fix, "isFixedFontsize", true);
                // With the delay off, the fix does not wait, so the asserts can read the label's
                // values as soon as the load returns.
                Set(fix, "isDelay", false);
                Set(fix, "listLanguage", new List<LanguageInfor>
                {
                    new LanguageInfor { id = Language.SimplifiedChinese, fixedFontSize = 30f, fixedLineSpace = -5f }
                });
                var label = new GameObject("Label");
                label.transform.SetParent(panel.transform);
                text = label.AddComponent<TextMeshProUGUI>();
            });

            Assert.Equal(30f, text.fontSize);
            Assert.Equal(-5f, text.lineSpacing);
        }
    }
}
