/*
 * Holds the data for the credits screen. Each translator entry can turn its language into a
 * display name, and a manifest asset lists the credit groups.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX 
{
    [System.Serializable]
    public struct CreditsTranslationMember
    {
        public string nameMember;
        public NORDEVEX.UI.Language language;
        public TranslationType translationType;

		/// <summary>
		/// Returns the English name of the member's language. Languages not listed in the switch
		/// return an empty string.
		/// </summary>
		public string GetString() {
			switch(language)
			{
				case NORDEVEX.UI.Language.English: 			return "English";
				case NORDEVEX.UI.Language.Japanese: 			return "Japanese";
				case NORDEVEX.UI.Language.German: 			return "German";
				case NORDEVEX.UI.Language.TraditionalChinese: return "Traditional Chinese";
				case NORDEVEX.UI.Language.SimplifiedChinese: return "Simplified Chinese";
				case NORDEVEX.UI.Language.Russian: 			return "Russian";
				case NORDEVEX.UI.Language.Vietnamese: 		return "Vietnamese";
				case NORDEVEX.UI.Language.Korean: 			return "Korean";
			}
			return "";
		}
    }

    [CreateAssetMenu(menuName = "Database/CreditsManifest")]
    public class CreditsManifest : ScriptableObject
    {
        /// <summary>
        /// Credit groups shown on the credits screen.
        /// </summary>
        public List<DetailsTypeCredits> list;
    }
}
