/*
 * Toggle row for the static damage number flag on CastingSystem. LoadSaveShowDamageNumber sets the
 * flag from PlayerPrefs and defaults it to on. A toggle change writes the flag, plays the select
 * sound and saves 1 or 0. Next, Previous and Action only set the toggle, and the change itself
 * reaches the flag through the listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI {
public class UISettingsShowDamageNumber : MonoBehaviour, IUISettingsToggleController
{
    [SerializeField] private Toggle toglle;

    #region MONOBEHAVIOUR
    private void Awake()
    {
        // Awake runs before OnEnable adds the listener, so this initial value plays no sound and
        // saves nothing.
        toglle.isOn = CastingSystem.showDamageNumber;
    }

    private void OnEnable()
    {
        toglle.onValueChanged.AddListener(SetShowDamageNumber);
    }

    private void OnDisable()
    {
        toglle.onValueChanged.RemoveListener(SetShowDamageNumber);
    }

    #endregion

    private void SetShowDamageNumber(bool isOn)
    {
        CastingSystem.showDamageNumber = isOn;
        SoundManager.Instance.PlayUISound(GameSoundID.StoreItemSelect);
        PlayerPrefs.SetInt("ShowDamageNumber", isOn ? 1 : 0);
    }

    public static void LoadSaveShowDamageNumber()
    {
        if (PlayerPrefs.HasKey("ShowDamageNumber"))
        {
            CastingSystem.showDamageNumber = PlayerPrefs.GetInt("ShowDamageNumber") == 1;
        }
        else
        {
            CastingSystem.showDamageNumber = true;
            PlayerPrefs.SetInt("ShowDamageNumber", 1);
        }
    }

    /// <summary>
    /// Next turns the toggle on and Previous turns it off; both leave it as it is if already set,
    /// so no change event fires.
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
