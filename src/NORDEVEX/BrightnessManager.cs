/*
 * Applies a brightness setting as post-exposure on the Color Adjustments override of a global URP
 * volume. A UnityAtoms FloatVariable drives it. Awake registers a listener on the variable's
 * Changed event. Start then loads the stored PlayerPrefs value into the variable, or 0 when none
 * is stored. A change that reaches the listener goes through the Brightness setter, which writes
 * postExposure and saves the value back to PlayerPrefs. Registering in Awake, before Start writes
 * the variable, lets the loaded value reach the volume.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace NORDEVEX
{ 
    public class BrightnessManager : MonoBehaviour
    {
        private static BrightnessManager _Instance;
        public static BrightnessManager Instance => _Instance;

        [SerializeField] private Volume globalVolume;
        [SerializeField] private FloatVariable _brightness;

        private ColorAdjustments _colorAdjustments;
        public bool IsBrightness => _colorAdjustments != null;
        private void Awake()
        {
            // The first instance to wake becomes the singleton; later instances keep running but
            // do not replace it.
            if (_Instance == null)
            {
                _Instance = this;
            }

            // When the profile has no Color Adjustments override, _colorAdjustments stays null.
            // Brightness then reads 0, ignores writes, and IsBrightness reports false.
            if (globalVolume.profile.TryGet(out ColorAdjustments tempVig))
            {
                _colorAdjustments = tempVig;
            }

            _brightness.Changed.Register(OnBrightnessChange);
        }

        private void Start()
        {
            if (PlayerPrefs.HasKey("Brightness"))
            {
                float brightness = PlayerPrefs.GetFloat("Brightness");
                _brightness.Value = brightness;
            }
            else
            {
                _brightness.Value = 0.0f;
            }
        }

        public float Brightness
        {
            get
            {
                if (_colorAdjustments == null)
                {
                    return 0.0f;
                }
                else
                {
                    return _colorAdjustments.postExposure.value;
                }
            }

            set
            {
                if (_colorAdjustments == null)
                {
                    // Without the override, the value is not persisted either, so PlayerPrefs
                    // keeps whatever it held before.
                    return;
                }
                _colorAdjustments.postExposure.value = value;
                PlayerPrefs.SetFloat("Brightness", value);
                // Each change is flushed to disk at once, so a slider drag writes once per
                // reported value.
                PlayerPrefs.Save();
            }
        }

        public void OnBrightnessChange(float value)
        {
            Brightness = value;
        }

        private void OnDestroy()
        {
            _brightness.Changed.Unregister(OnBrightnessChange);
        }
    }
}
