/*
 * Volume row that maps a 0–100 slider to SoundManager.Volume in the 0–1 range and shows the value
 * as a rounded-up percentage. Left and right move the slider by offset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI {
public class UISettingsSound : MonoBehaviour, IUISettingsToggleController
{
    [SerializeField][Range(0f, 5f)] private float offset = 1f;

    [SerializeField] private Slider slider;

    [SerializeField] private TextMeshProUGUI percentage;

    #region MONOBEHAVIOUR
    private void Awake()
    {
        // Awake runs before OnEnable adds the slider listener, so UpdateSound is called directly
        // to sync the label and volume.
        float volume = SoundManager.Instance.Volume * 100f;
        percentage.text = Mathf.CeilToInt(volume) + "%";
        slider.value = volume;
        UpdateSound(volume);
    }

    private void OnEnable()
    {
        slider.onValueChanged.AddListener(UpdateSound);
    }
    
    private void OnDisable()
    {
        slider.onValueChanged.RemoveListener(UpdateSound);
    }
    #endregion

    private void UpdateSound(float value)
    {
        // Rounded up, so 42.1 shows as 43%.
        percentage.text = Mathf.CeilToInt(value) + "%";
        SoundManager.Instance.Volume = value / 100f;
        Debug.Log("Current sound volume is: " + (value / 100f));
    }

    public void Next()
    {
        // Next and Previous step by offset; the Slider keeps the value within its own range.
        slider.value += offset;
    }

    public void Previous()
    {
        slider.value -= offset;
    }

    /// <summary>
    /// Select does nothing on this row.
    /// </summary>
    public void Action(int indexItem)
    {
        
    }
}
}
