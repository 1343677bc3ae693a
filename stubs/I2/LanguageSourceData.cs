// Stand-in for I2.Loc.LanguageSourceData (I2 Localization): a table of terms and their translation in each language.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
    [Serializable]
    public class LanguageSourceData
    {
        /// <summary>The language names, in the order of each term's translations.</summary>
        public List<string> languages = new List<string>();

        public List<TermData> terms = new List<TermData>();

        /// <summary>The term's translation in <paramref name="language"/>; null when the source lacks the term or the language.</summary>
        internal string GetTranslation(string term, string language)
        {
            int index = languages.IndexOf(language);
            if (index < 0)
            {
                return null;
            }
            var data = terms.Find(t => t.Term == term);
            return data != null && index < data.Languages.Length ? data.Languages[index] : null;
        }
    }
}
