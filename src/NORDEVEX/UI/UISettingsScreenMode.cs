/*
 * Screen mode option with a dropdown and left and right arrows. The allowed modes, their saved
 * names, the selected index and the count are static, so every instance shares them.
 * LoadSaveScreenMode must run before an instance's Awake: it builds the name list once, applies
 * the saved mode and sets the index that Awake and the arrows read. The dropdown, the arrows and
 * Next or Previous all go through SetScreenModeIndex, which applies the mode to Screen and saves
 * it in PlayerPrefs under "ScreenMode". Labels come from localization terms made of a prefix and
 * the saved name, and are rebuilt when OnChangeLanguage fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI {
public class UISettingsScreenMode : MonoBehaviour, IUISettingsToggleController
{
    [SerializeField] private TMP_Dropdown dropdown;
    [SerializeField]private Button left;
    [SerializeField]private Button right;
    private static int currentIndexScreenMode;
    private static int maxNumberScreenMode;
    public static Action OnChangeResolutionFullscreen;
    public static Action OnChangeResolutionWindowed;
    public static Action OnChangeLanguage;
    /// <summary>
    /// The order of this list sets the dropdown and arrow index order.
    /// </summary>
    private static readonly List<FullScreenMode> screenModes = new List<FullScreenMode>
    {
        FullScreenMode.FullScreenWindow, FullScreenMode.Windowed
    };
    private static List<string> screenModeTexts = new List<string>();
    
    #region MONOBEHAVIOUR
    private void Awake()
    {
        dropdown.options.Clear();
        // If LoadSaveScreenMode has not run yet, the name list is empty and the dropdown gets no
        // options.
        for (int i = 0; i < screenModeTexts.Count; i++)
        {
            string key = screenModeTexts[i];
            string translation = TranslationUtil.GetTermTranslationSafe("UI_Settings_Screen_" + key);
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(translation);
            dropdown.options.Add(optionData);
        }
        UISettings.SetVisibleButton(currentIndexScreenMode, maxNumberScreenMode, left, right);
    }
    private void Start()
    {
        SettingDropDownList();
    }
    private void OnEnable()
    {
        dropdown.onValueChanged.AddListener(SetScreenModeIndex);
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
        dropdown.onValueChanged.RemoveListener(SetScreenModeIndex);
        left.onClick.RemoveListener(Previous);
        right.onClick.RemoveListener(Next);
    }
    #endregion
    private void SetValueDropdown()
    {
        dropdown.options.Clear();
        
        for (int i = 0; i < screenModeTexts.Count; i++)
        {
            string key = screenModeTexts[i];
            string translation = TranslationUtil.GetTermTranslationSafe("UI_Settings_Screen_" + key);
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(translation);
            dropdown.options.Add(optionData);
        }
        
        SettingDropDownList();
    }
    
    /// <summary>
    /// Names other than "Fullscreen" and "Windowed" do nothing.
    /// </summary>
    private static void SetScreen(string s)
    {
        switch (s)
        {
            case "Fullscreen":
            {
                FullScreen();
                break;
            }
            case "Windowed":
            {
                Windowed();
                break;
            }
        }
    }
    
    private static void FullScreen()
    {
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        PlayerPrefs.SetString("ScreenMode", "Fullscreen");
    }
    
    private static void Windowed()
    {
        Screen.fullScreenMode = FullScreenMode.Windowed;
        PlayerPrefs.SetString("ScreenMode", "Windowed");
    }
    
    /// <summary>
    /// Points the caption's Localize term at the saved mode and selects it without firing
    /// onValueChanged, so the mode is not applied or saved again. An unmatched saved name leaves
    /// the dropdown unchanged.
    /// </summary>
    private void SettingDropDownList()
    {
        string mode = PlayerPrefs.GetString("ScreenMode");
        for (int i = 0; i < screenModeTexts.Count; i++)
        {
            string modeText = screenModeTexts[i];
            if (modeText == mode)
            {
                Localize localize = dropdown.captionText.GetComponent<Localize>();
                string key = "UI_Settings_Screen_" + mode;
                localize.SetTerm(key);
                dropdown.SetValueWithoutNotify(i);
                return;
            }
        }
    }

    public static void LoadSaveScreenMode()
    {
        // The names are built only once, since the list is static.
        if (!screenModeTexts.Any())
        {
            foreach (FullScreenMode screenMode in screenModes)
            {
                switch (screenMode)
                {
                    case FullScreenMode.FullScreenWindow:
                        screenModeTexts.Add("Fullscreen");
                        break;
                    case FullScreenMode.Windowed:
                        screenModeTexts.Add("Windowed");
                        break;
                }
            }
            maxNumberScreenMode = screenModes.Count;
        }
        SetScreenMode();
    }
    
    
    private static void SetScreenMode()
    {
        // A saved name that matches a known mode is applied and its index stored. A missing or
        // unknown value falls back to index 0, "Fullscreen", and that value is saved.
        if (PlayerPrefs.HasKey("ScreenMode"))
        {
            string mode = PlayerPrefs.GetString("ScreenMode");
            for (int i = 0; i < screenModeTexts.Count; i++)
            {
                string modeText = screenModeTexts[i];
                if (mode == modeText)
                {
                    SetScreen(mode);
                    currentIndexScreenMode = i;
                    return;
                }
            }
        }
        currentIndexScreenMode = 0;
        string currentModeText = screenModeTexts[0];
        PlayerPrefs.SetString("ScreenMode", currentModeText);
        SetScreen(currentModeText);
    }
    
    /// <summary>
    /// Shared by the dropdown callback and the arrows; it updates the arrow buttons, then applies
    /// and saves the mode.
    /// </summary>
    private void SetScreenModeIndex(int index)
    {
        string modeText = screenModeTexts[index];
        currentIndexScreenMode = index;
        UISettings.SetVisibleButton(currentIndexScreenMode, maxNumberScreenMode, left, right);
        SetScreen(modeText);
    }
    
    /// <summary>
    /// Next and Previous move within 0 to max − 1 and do nothing at the ends. With two modes, Next
    /// from 0 selects 1, Windowed, and a second Next does nothing. SetValueWithoutNotify syncs the
    /// dropdown without running SetScreenModeIndex twice.
    /// </summary>
    public void Next()
    {
        if (currentIndexScreenMode < maxNumberScreenMode - 1)
        {
            ++currentIndexScreenMode;
            SetScreenModeIndex(currentIndexScreenMode);
            dropdown.SetValueWithoutNotify(currentIndexScreenMode);
            SoundManager.Instance.PlayUISound(GameSoundID.StoreItemSelect);
        }
    }

    public void Previous()
    {
        if (currentIndexScreenMode > 0)
        {
            --currentIndexScreenMode;
            SetScreenModeIndex(currentIndexScreenMode);
            dropdown.SetValueWithoutNotify(currentIndexScreenMode);
            SoundManager.Instance.PlayUISound(GameSoundID.StoreItemSelect);
        }
    }
    
    /// <summary>
    /// Opens the dropdown only when no dropdown is already open and this row's sibling index equals
    /// the given row index, so the row's sibling order has to match the controller's row order.
    /// Setting IsControlElement first routes the next Select and Back to the dropdown.
    /// TMP_Dropdown.OnSubmit shows the option list.
    /// </summary>
    public void Action(int indexItem)
    {
        IUISettingsController controller = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
        if (controller.IsControlElement == false && transform.GetSiblingIndex() == indexItem)
        {
            controller.IsControlElement = true;
            dropdown.OnSubmit(null);
        }
    }
}
}
