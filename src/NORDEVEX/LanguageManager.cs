/*
 * Picks the startup language once on Awake and applies it to the I2 localization manager, the
 * saved preferences and a shared StringVariable. When the game config enables language control, a
 * language saved under the "Language" key wins. If nothing is saved, or control is off, the
 * config's Korean flag chooses between "Korean" and "English".
 */
using I2.Loc;
using UnityAtoms.BaseAtoms;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    //savedata 로드후 게임이 시작시 로드된 언어를 check 해서 이벤트를 발생시킨다
    public class LanguageManager : MonoBehaviour
    {
        [SerializeField]
        StringVariable _language = default;

        [SerializeField] private bool useCheatLanguage;

        [SerializeField] private string languageChange;

        void Awake()
        {
            string language = "English";

            if (DataManager.Instance.GameConfig.useLanguageControl)
            {
                if (PlayerPrefs.HasKey("Language"))
                {
                    language = PlayerPrefs.GetString("Language");
                }
                else
                {
                    language = DataManager.Instance.GameConfig.useLanguageKorean ? "Korean" : "English";
                }
            }
            else
            {
                language = DataManager.Instance.GameConfig.useLanguageKorean ? "Korean" : "English";
            }


            // Writing the choice back means a config-derived default is also saved, and it is read
            // on the next launch when language control is on.
            LocalizationManager.CurrentLanguage = language;
            PlayerPrefs.SetString("Language", language);
            PlayerPrefs.Save();

            this._language.Value = language;
        }
    }
}
