/*
 * Registers a small two-language term source, then checks that the language drop-down applies,
 * stores and announces its language, and that Utilities.TagString turns tag keys into display
 * text.
 */
using System.Collections.Generic;
using System.Reflection;
using I2.Loc;
using NORDEVEX;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LocalizationTests : EngineTest
    {
        /// <summary>
        /// Both tests call this first; each term gets its English and French text in the same order
        /// as the languages list.
        /// </summary>
        private static void AddLanguages()
        {
            var source = new LanguageSourceData();
            source.languages.AddRange(new[] { "English", "French" });
            source.terms.Add(new TermData { Term = "Tag_Fire", Languages = new[] { "fire damage", "dégâts de feu" } });
            source.terms.Add(new TermData { Term = "Tag_Ice", Languages = new[] { "ICE", "glace" } });
            LocalizationManager.AddSource(source);
        }

        [Fact]
        public void LanguageDropDownAppliesSavesAndAnnouncesItsLanguage()
        {
            AddLanguages();
            var languageChange = ScriptableObject.CreateInstance<VoidEvent>();
            int raised = 0;
            languageChange.Register(() => raised++);
            LanguageDropDown dropDown = null;
            TMP_Text label = null;
            EngineLoop.Load(() =>
            {
                var labelObject = new GameObject("Label");
                label = labelObject.AddComponent<TextMeshProUGUI>();
                labelObject.AddComponent<Localize>().SetTerm("Tag_Fire");
                dropDown = new GameObject("French").AddComponent<LanguageDropDown>();
                dropDown.language = "French";
                Set(dropDown, "OnLanguageChange", languageChange);
            });

            // LanguageChange is non-public, so reflection calls it directly with no arguments.
            typeof(LanguageDropDown).GetMethod("LanguageChange", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dropDown, null);

            Assert.Equal("French", LocalizationManager.CurrentLanguage);
            Assert.Equal("French", PlayerPrefs.GetString("Language"));
            Assert.Equal(1, raised);
            // The label carries a Localize component on Tag_Fire, so after the change it is
            // expected to show the French text.
            Assert.Equal("dégâts de feu", label.text);
        }

        [Fact]
        public void TagStringTitleCasesEnglishTagsAndMarksMissingOnes()
        {
            AddLanguages();

            string tags = Utilities.TagString(new List<string> { "Tag_Fire", "Tag_Ice", "Tag_Unknown" });

            // "fire damage" is title-cased to "Fire Damage", "ICE" keeps its capitals, and the
            // unknown tag becomes "?", all joined with a comma and a space.
            Assert.Equal("Fire Damage, ICE, ?", tags);
        }
    }
}
