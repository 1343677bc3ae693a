/*
 * V-sync row that maps its toggle to QualitySettings.vSyncCount, 0 for off and 1 for on, and saves
 * the count in PlayerPrefs under "vsync". LoadSaveVsync applies the saved count and defaults it to
 * 1. SetVisible hides the row and forces v-sync off while UISettingsLimitFPS.enable is set, and
 * shows it otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI {
public class UISettingsVSync : MonoBehaviour, IUISettingsToggleController
{
    [SerializeField] private Toggle toglle;

    #region MONOBEHAVIOUR
    private void Awake()
    {
        // Any count other than 0 shows as on. This runs before OnEnable adds the listener, so
        // nothing is saved here.
        toglle.isOn = QualitySettings.vSyncCount != 0;
    }

    private void OnEnable()
    {
        toglle.onValueChanged.AddListener(SetVsync);
    }

    private void OnDisable()
    {
        toglle.onValueChanged.RemoveListener(SetVsync);
    }
    #endregion

    private void SetVsync(bool isOn)
    {
        QualitySettings.vSyncCount = !isOn ? 0 : 1;
        SoundManager.Instance.PlayUISound(GameSoundID.StoreItemSelect);
        PlayerPrefs.SetInt("vsync", QualitySettings.vSyncCount);
    }

    public static void LoadSaveVsync()
    {
        if (PlayerPrefs.HasKey("vsync"))
        {
            QualitySettings.vSyncCount = PlayerPrefs.GetInt("vsync");
        }
        else
        {
            QualitySettings.vSyncCount = 1;
            PlayerPrefs.SetInt("vsync", 1);
        }
    }

    /// <summary>
    /// Hide sets the toggle off and then calls SetVsync directly, so v-sync is applied and saved as
    /// off even when the toggle was already off and no change event fires.
    /// </summary>
    public void SetVisible()
    {
        if (UISettingsLimitFPS.enable)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    /// <summary>
    /// Re-applies and saves the current count before the row is activated.
    /// </summary>
    public void Show()
    {
        SetVsync(QualitySettings.vSyncCount != 0);
        gameObject.SetActive(true);
    }
    public void Hide()
    {
        toglle.isOn = false;
        SetVsync(toglle.isOn);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Next turns the toggle on and Previous turns it off; Action flips it. The change reaches
    /// SetVsync through the listener.
    /// </summary>
    public void Next()
    {
        if (!toglle.isOn)
        {
            toglle.isOn = true;
        }
    }

    public void Previous()
    {
        if (toglle.isOn)
        {
            toglle.isOn = false;
        }
    }
    
    public void Action(int indexItem)
    {
        toglle.isOn = !toglle.isOn;
    }
}
}
