// Stand-in for I2.Loc.LocalizationManager (I2 Localization): the current language, and term lookups in the added language sources.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static readonly List<LanguageSourceData> _sources = new List<LanguageSourceData>();
        private static string _currentLanguage = "";

        static LocalizationManager() => EngineLoop.Resetting += () =>
        {
            _sources.Clear();
            _currentLanguage = "";
            LanguageChanged = null;
        };

        /// <summary>Raised when the current language changes, so that the Localize components translate their terms again.</summary>
        internal static event Action LanguageChanged;

        /// <summary>Adds a source of terms, as the game's language source is loaded under the engine. Until a language is chosen, the first language of the first source is current.</summary>
        public static void AddSource(LanguageSourceData source)
        {
            if (!_sources.Contains(source))
            {
                _sources.Add(source);
            }
            if (_currentLanguage == "" && source.languages.Count > 0)
            {
                CurrentLanguage = source.languages[0];
            }
        }

        /// <summary>The language terms are translated to. Setting a language that no source has changes nothing.</summary>
        public static string CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                var language = FindLanguage(value, true);
                if (language == null || language == _currentLanguage)
                {
                    return;
                }
                _currentLanguage = language;
                LanguageChanged?.Invoke();
            }
        }

        /// <summary>The translation of <paramref name="term"/> in the current language, or in <paramref name="overrideLanguage"/>; null when no source has it.</summary>
        public static string GetTermTranslation(string term, bool fixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            if (string.IsNullOrEmpty(term))
            {
                return null;
            }
            string language = overrideLanguage != null ? FindLanguage(overrideLanguage, true) : _currentLanguage;
            foreach (var source in _sources)
            {
                var translation = source.GetTranslation(term, language);
                if (translation != null)
                {
                    return translation;
                }
            }
            return null;
        }

        public static bool HasLanguage(string language, bool allowDiscardingRegion = true, bool initialize = true, bool skipDisabled = true)
            => FindLanguage(language, allowDiscardingRegion) != null;

        /// <summary>The names of the languages of all the sources, each once.</summary>
        public static List<string> GetAllLanguages() => _sources.SelectMany(s => s.languages).Distinct().ToList();

        /// <summary>The name a source gives <paramref name="language"/> (case aside); with <paramref name="allowDiscardingRegion"/>, "English (Canada)" also finds "English".</summary>
        private static string FindLanguage(string language, bool allowDiscardingRegion)
        {
            if (string.IsNullOrEmpty(language))
            {
                return null;
            }
            var all = GetAllLanguages();
            var found = all.FirstOrDefault(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
            if (found == null && allowDiscardingRegion)
            {
                found = all.FirstOrDefault(l => string.Equals(WithoutRegion(l), WithoutRegion(language), StringComparison.OrdinalIgnoreCase));
            }
            return found;
        }

        private static string WithoutRegion(string language)
        {
            int index = language.IndexOf('(');
            return (index < 0 ? language : language.Substring(0, index)).Trim();
        }
    }
}
