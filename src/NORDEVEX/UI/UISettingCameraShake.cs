/*
 * Binds a toggle to the camera-shake IntVariable, which stores 1 for on and 0 for off. Every
 * change is also saved to PlayerPrefs under "CameraShake". Action flips the toggle, and Next and
 * Previous force it on or off. Each change reaches SetShakeCamera through onValueChanged, so it
 * saves and plays the click sound only while the component is enabled.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISettingCameraShake : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField] private Toggle toggle;

        [SerializeField] private IntVariable _onShakeCamera;

        private void Awake()
        {
            // Awake runs before OnEnable adds the listener, so loading the stored value neither
            // plays a sound nor writes PlayerPrefs.
            toggle.isOn = _onShakeCamera.Value == 1 ? true : false;
        }

        private void OnEnable()
        {
            toggle.onValueChanged.AddListener(SetShakeCamera);
        }

        private void OnDisable()
        {
            toggle.onValueChanged.RemoveListener(SetShakeCamera);
        }

        private void SetShakeCamera(bool isOn)
        {
            SoundManager.Instance.PlayUISound(GameSoundID.UIButtonClickSFX);
            var value = isOn ? 1 : 0;
            _onShakeCamera.Value = value;
            PlayerPrefs.SetInt("CameraShake", value);
        }

        public void Action(int indexItem)
        {
            toggle.isOn = !toggle.isOn;
        }

        public void Next()
        {
            // Setting isOn to its current value raises no event, so Next on a toggle that is
            // already on does nothing.
            if (toggle.isOn == false) toggle.isOn = true;

        }

        public void Previous()
        {
            if (toggle.isOn == true) toggle.isOn = false;
        }
    }
}
