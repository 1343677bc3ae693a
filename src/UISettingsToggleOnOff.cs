/*
 * Shows textOn while the toggle is on and textOff while it is off.
 */
using DuloGames.UI;
using UnityEngine;

public class UISettingsToggleOnOff : UIToggle_OnOff
{
    [Header("Text On Off")]
    [SerializeField] private GameObject textOn;
    [SerializeField] private GameObject textOff;

    protected void OnEnable()
    {
        base.toggle.onValueChanged.AddListener(OnTextChange);
        // Called once with the current state so the texts match before any change event fires. If
        // either text object is missing, an error is logged instead.
        OnTextChange(base.toggle.isOn);
        base.OnEnable();
    }

    public void OnTextChange(bool state)
    {
        if (textOff == null || textOn == null)
        {
            Debug.LogError(" textOn or textOff is null");
            return;
        }

        textOn.SetActive(state ? true : false);
        textOff.SetActive(state ? false : true);
    }
}
