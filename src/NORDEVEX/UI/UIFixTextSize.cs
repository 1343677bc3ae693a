/*
 * Applies a per-language font size and line spacing to every TextMeshProUGUI, or legacy Text,
 * under this GameObject. listLanguage entries are matched against I2 Localization's current
 * language, and the defaults apply when none matches. It runs in Awake and again on every enable,
 * optionally one frame later. It does nothing unless isFixedFontsize is set and the list is
 * non-empty.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using Sirenix.Utilities;

namespace NORDEVEX.UI
{
    public class UIFixTextSize : MonoBehaviour
    {
        [SerializeField] private bool isTextMeshProGUI = false;
        [Header("font size")]
        [SerializeField] private bool isFixedFontsize = false;
        [SerializeField] private List<LanguageInfor> listLanguage = new List<LanguageInfor> ();
        [SerializeField] private float defaultFontSize = 48;
        [SerializeField] private float defaultLineSpace;
        [SerializeField] private bool isDelay = true;
        

        private string GetLanguage(string id)
        {
            // Puts a space between each lowercase-uppercase pair, so an id such as
            // "ChineseSimplified" becomes "Chinese Simplified" before it is compared with the
            // current language name.
            return Regex.Replace(id, "([a-z])([A-Z])", "$1 $2");
        }

        private void Awake()
        {
            FixSizeText();
        }
        
        private void OnEnable()
        {
            if (isDelay)
            {
                StartCoroutine(DelayFix());
            }
            else
            {
                FixSizeText();
            }
        }

        private System.Collections.IEnumerator DelayFix()
        {
            yield return null;
            FixSizeText();
        }

        private void FixSizeText()
        {
            if(listLanguage.Count == 0) return;
            
            if (!isFixedFontsize) return;

            // When no entry matches, both defaults are used. The second lookup finds the same
            // entry, and the spacing is read from the first lookup's result.
            float fontSize = defaultFontSize;
            if (CheckCurrentLanguage(out LanguageInfor currentLanguage))
            {
                fontSize = currentLanguage.fixedFontSize;
            }
            
            float lineSpace = defaultLineSpace;
            if (CheckCurrentLanguage(out LanguageInfor languageInfor))
            {
                lineSpace = currentLanguage.fixedLineSpace;
            }

            if (isTextMeshProGUI)
            {
                foreach (var text in GetComponentsInChildren<TextMeshProUGUI>())
                {
                    text.fontSize = fontSize;
                    text.lineSpacing = lineSpace;
                }
            }
            else
            {
                foreach (var text in GetComponentsInChildren<Text>())
                {
                    // Legacy Text takes an integer size, so 30.7 is truncated to 30; line spacing
                    // is not applied on this path.
                    text.fontSize = (int) fontSize;
                }
            }
        }

        private bool CheckCurrentLanguage(out LanguageInfor languageInfor)
        {
            languageInfor = default;
            
            var currentLanguage = global::I2.Loc.LocalizationManager.CurrentLanguage;

            foreach (var lang in listLanguage)
            {
                var language = lang;
                
                // The first matching entry wins, so later entries with the same id are ignored.
                if (GetLanguage(language.id.ToString()) == currentLanguage)
                {
                    languageInfor = language; 
                    return true;
                }
            }

            return false;
        }
    }
}
