/*
 * Sets the camera angle from the CameraProfileManager's profiles, using the PlayerPrefs key
 * "Camera_Angle", which holds a profile name. LoadSaveCameraAngle must run first: it fills the
 * static list and count, turns the saved name into currentIndexCameraAngle, and hooks run start to
 * apply that profile. Instances build their dropdown from that list in Awake. Dropdown changes,
 * Next and Previous go through SetCameraAngleIndex, which saves the name and applies the profile
 * at once only in the GameStarted state. The list, index, count and OnChangeLanguage are static
 * and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UISettingsCameraAngle : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private Button left;
        [SerializeField] private Button right;

        /// <summary>
        /// Static, and empty until LoadSaveCameraAngle fills it; an instance that wakes before then
        /// builds no options.
        /// </summary>
        static List<VirtualCameraProfile> listCameraAngle = new List<VirtualCameraProfile>();
        private static int currentIndexCameraAngle;
        private static int maxNumberCameraAngle;
        /// <summary>
        /// Each enabled instance hooks SetValueDropdown here, so invoking it rebuilds every
        /// instance's translated options.
        /// </summary>
        public static Action OnChangeLanguage;

        private void Awake()
        {
            dropdown.options.Clear();
            foreach (var item in listCameraAngle)
            {
                TMP_Dropdown.OptionData temp = new TMP_Dropdown.OptionData(TranslationUtil.GetTermTranslationSafe($"UI_Settings_CameraAngle_{item.profileType}"));
                dropdown.options.Add(temp);
            }

            UISettings.SetVisibleButton(currentIndexCameraAngle, maxNumberCameraAngle, left, right);
        }

        private void Start()
        {
            SettingDropDownList();
        }

        private void OnEnable()
        {
            dropdown.onValueChanged.AddListener(SetCameraAngleIndex);
            left.onClick.AddListener(Previous);
            right.onClick.AddListener(Next);

            // Removing first keeps one handler per instance however often it is enabled; the
            // handler is never removed in OnDisable, only in OnDestroy.
            OnChangeLanguage -= SetValueDropdown;
            OnChangeLanguage += SetValueDropdown;
        }

        private void OnDestroy()
        {
            OnChangeLanguage -= SetValueDropdown;
        }

        private void OnDisable()
        {
            dropdown.onValueChanged.RemoveListener(SetCameraAngleIndex);
            left.onClick.RemoveListener(Previous);
            right.onClick.RemoveListener(Next);
        }

        private void SetValueDropdown()
        {
            dropdown.options.Clear();

            foreach (var item in listCameraAngle)
            {
                TMP_Dropdown.OptionData temp = new TMP_Dropdown.OptionData(TranslationUtil.GetTermTranslationSafe($"UI_Settings_CameraAngle_{item.profileType}"));
                dropdown.options.Add(temp);
            }

            SettingDropDownList();
        }

        private void SettingDropDownList()
        {
            // The dropdown is matched by profile name; if no profile has the saved name, the
            // dropdown keeps its current value and caption.
            var key = PlayerPrefs.GetString("Camera_Angle");
            for (int i = 0; i < listCameraAngle.Count; i++)
            {
                if (key == listCameraAngle[i].profileName)
                {
                    var item = dropdown.captionText.GetComponent<Localize>();
                    var term = $"UI_Settings_CameraAngle_{listCameraAngle[i].profileType}";
                    item.SetTerm(term);

                    // WithoutNotify stops restoring the saved choice from re-saving it or applying
                    // the profile.
                    dropdown.SetValueWithoutNotify(i);
                    break;
                }
            }
        }

        public static void LoadSaveCameraAngle()
        {
            var cameraProfilerManager = FindObjectOfType<CameraProfileManager>();
            var gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            // The game state provider is resolved before this check, so the container must provide
            // it even when no profile manager exists.
            if (cameraProfilerManager == null) return;

            if (cameraProfilerManager.Profiles.Count <= 0) return;

            // Only the first call that finds a non-empty list adopts the profiles; later calls
            // keep that list and count.
            if (!listCameraAngle.Any())
            {
                listCameraAngle = cameraProfilerManager.Profiles;
                maxNumberCameraAngle = listCameraAngle.Count;
            }

            SetCameraAngle();
            // When a run starts, OnRunStart applies the profile at the current index, so a choice
            // made outside GameStarted takes effect then.
            gameStateProvider.OnRunStart += OnRunStart;
        }

        private static void SetCameraAngle()
        {
            if (PlayerPrefs.HasKey("Camera_Angle"))
            {
                var profileName = PlayerPrefs.GetString("Camera_Angle");
                for (int i = 0; i < listCameraAngle.Count; i++)
                {
                    if (profileName == listCameraAngle[i].profileName)
                    {
                        currentIndexCameraAngle = i;
                        return;
                    }
                }
            }
            
            // Runs when the key is missing or names no known profile: the first profile is chosen
            // and its name saved, so afterwards the key names a listed profile.
            currentIndexCameraAngle = 0;
            PlayerPrefs.SetString("Camera_Angle", listCameraAngle[currentIndexCameraAngle].profileName);
        }

        private static void SetCameraAngle(VirtualCameraProfile profile)
        {
            var cameraProfilerManager = FindObjectOfType<CameraProfileManager>();
            var tAGameManager = FindObjectOfType<TAGameManager>();
            // The manager and game manager are looked up on every change, and the profile is
            // applied only in GameStarted; otherwise the choice waits for the next run start.
            if (cameraProfilerManager && tAGameManager && tAGameManager.CurrentMasterGameState == FSM.MasterGameState.GameStarted)
            {
                cameraProfilerManager.SetProfile(profile, true);
            }
        }

        private void SetCameraAngleIndex(int index)
        {
            currentIndexCameraAngle = index;
            PlayerPrefs.SetString("Camera_Angle", listCameraAngle[currentIndexCameraAngle].profileName);
            SetCameraAngle(listCameraAngle[currentIndexCameraAngle]);
            UISettings.SetVisibleButton(currentIndexCameraAngle, maxNumberCameraAngle, left, right);
        }

        public void Next()
        {
            // With 3 profiles, Next at index 2 is ignored, and from index 1 it moves to 2.
            if (currentIndexCameraAngle < maxNumberCameraAngle - 1)
            {
                currentIndexCameraAngle++;
                SetCameraAngleIndex(currentIndexCameraAngle);
                // Synced silently so the dropdown's onValueChanged does not run
                // SetCameraAngleIndex a second time.
                dropdown.SetValueWithoutNotify(currentIndexCameraAngle);
                SoundManager.Instance.PlayUISound(GameSoundID.UIButtonClickSFX);
            }
        }

        public void Previous()
        {
            if (currentIndexCameraAngle > 0)
            {
                currentIndexCameraAngle--;
                SetCameraAngleIndex(currentIndexCameraAngle);
                dropdown.SetValueWithoutNotify(currentIndexCameraAngle);
                SoundManager.Instance.PlayUISound(GameSoundID.UIButtonClickSFX);
            }
        }

        public void Action(int indexItem)
        {
            var uiSettingsController = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
            // Opens the dropdown only when no element is under control and indexItem equals this
            // object's sibling position, then marks the controller as controlling an element.
            if (!uiSettingsController.IsControlElement && transform.GetSiblingIndex() == indexItem)
            {
                uiSettingsController.IsControlElement = true;
                dropdown.OnSubmit(null);
            }
        }

        private static void OnRunStart()
        {
            // Uses the shared static index, so the latest choice from any instance, or the saved
            // key, is what gets applied.
            SetCameraAngle(listCameraAngle[currentIndexCameraAngle]);
        }
    }
}
