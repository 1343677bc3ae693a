using System.Collections.Generic;
using UnityAtoms.BaseAtoms;
using I2.Loc;
using UnityEngine;
using VoidEvent = UnityAtoms.BaseAtoms.VoidEvent;

namespace NORDEVEX
{
    /// <summary>
    /// 현재 dropdown 에서 발생하는 이벤트를 받아서 다국어 처리작업을 해줍니다
    /// </summary>
    public class LanguageDropDown: MonoBehaviour
    {
        public string language; //dropdown 의 option에 들어갈 이름
        
        [SerializeField]
        VoidEvent OnLanguageChange;

        List<string> list;

        void Awake()
        {
            // Gets the language names known to the localization manager.
            list = LocalizationManager.GetAllLanguages();
        }

        /// <summary>
        /// ez version
        /// </summary>
        void LanguageChange()
        {
            // Applies the language, saves it under the "Language" key that LanguageManager reads
            // at startup, then raises the event so listeners can refresh their terms.
            LocalizationManager.CurrentLanguage = language;
            PlayerPrefs.SetString("Language", language);
            PlayerPrefs.Save();
            OnLanguageChange.Raise();

            //Notify Object NotifyLanguageChange to refresh their terms
        }
    }
}
