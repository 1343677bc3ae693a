/*
 * Mirrors the show-DPS toggle into an integer atom variable, 1 for on and 0 for off, and saves it
 * in PlayerPrefs under "ShowDPS".
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISettingShowDPS : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField]
        Toggle toggle;

        [SerializeField] UnityAtoms.BaseAtoms.IntVariable _onShowDPS;
		
        void Awake()
		{
            Debug.Log("UISettingShowDPS isOn " + _onShowDPS.Value.ToString());
            // Set before OnEnable adds the listener, so the initial state neither plays a sound
            // nor saves.
            toggle.isOn = _onShowDPS.Value == 1 ? true : false;
        }

        void OnEnable()
        {
            toggle.onValueChanged.AddListener(SetShowDPS);
		}

		void OnDisable()
		{
            toggle.onValueChanged.RemoveListener(SetShowDPS);
		}

        private void SetShowDPS(bool isOn)
        {
            SoundManager.Instance.PlayUISound(GameSoundID.MENU_SETTINGS_SLIDER);

            var value = isOn ? 1 : 0;
            _onShowDPS.Value = value;
            PlayerPrefs.SetInt("ShowDPS", value);
        }

        public void Action(int indexItem)
        {
            // Action, Next and Previous only change isOn; the toggle's onValueChanged then runs
            // SetShowDPS. Next and Previous do nothing when the toggle already has the state they
            // set.
            toggle.isOn = !toggle.isOn;
        }

        public void Next()
        {
            if (!toggle.isOn)
            {
                toggle.isOn = true;
            }
        }

        public void Previous()
        {
            if (toggle.isOn)
            {
                toggle.isOn = false;
            }
        }
    }
}
