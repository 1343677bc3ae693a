/*
 * Highlights one row of the settings menu and forwards mouse hovers to the settings controller.
 * The controller calls ShowSelected or HideSelected on every row each time the selection changes.
 * A row shows as selected by fading its highlight image in and tinting its label, and optionally
 * its value text, with the selected color. When the mouse enters a row, the row stores its own
 * index in the controller's static selection index and asks the controller to redraw. The toggle
 * controller found on the same object is exposed so the controller can send Next, Previous and
 * Action input to it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI {
public class UISettingScreenSelectable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Tween")]
    [SerializeField] private Ease _ease = Ease.Linear;
    [SerializeField] private float duration = 0.15f;

    [SerializeField] private Image imageSelected;
    [SerializeField] private TextMeshProUGUI name;
    [SerializeField] private UISettingScreenSelectableToggleOnOff _toggleOnOff;

    [Header("Text Value")] 
    [SerializeField] private bool useTextValue;
    [SerializeField] private TextMeshProUGUI value;
    
    /// <summary>
    /// Label tint for the selected row; UnSelectedColor is opaque white.
    /// </summary>
    private readonly Color SelectedColor = new Color32(245, 231, 136, 255);
    private readonly Color UnSelectedColor = new Color32(255, 255, 255, 255);

    /// <summary>
    /// hoverColor and unHoverColor are the same white, opaque and fully transparent, used to show
    /// or hide the highlight image at once when a tab is switched.
    /// </summary>
    private readonly Color hoverColor = new Color32(255, 255, 255, 255);
    
    private readonly Color unHoverColor = new Color32(255, 255, 255, 0);

    private IUISettingsController _controller;

    private IUISettingsToggleController _toggleController;

    public IUISettingsToggleController ToggleController => _toggleController;

    #region MONOBEHAVIOUR
    private void Awake()
    {
        _toggleController = GetComponent<IUISettingsToggleController>();
    }

    private void Start()
    {
        _controller = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
    }
    #endregion
    
    /// <summary>
    /// On a tab switch the highlight appears at once instead of fading, so a freshly shown tab does
    /// not animate. The hover sound plays on every call, so it plays each time the controller
    /// redraws the selection.
    /// </summary>
    public void ShowSelected(bool isSwitchTab)
    {
        if (isSwitchTab)
        {
            imageSelected.color = hoverColor;
        }
        else
        {
            TweenSelected(endFade: 1);
        }
        SetColor(SelectedColor);
        if (_toggleOnOff)
        {
            _toggleOnOff.Show();
        }
        SoundManager.Instance.PlayUISound(GameSoundID.StoreItemHover);
    }

    public void HideSelected(bool isSwitchTab)
    {
        if (isSwitchTab)
        {
            imageSelected.color = unHoverColor;
        }
        else
        {
            TweenSelected(endFade: 0);
        }
        SetColor(UnSelectedColor);
        if (_toggleOnOff)
        {
            _toggleOnOff.Hide();
        }
    }

    /// <summary>
    /// Ignored unless the cursor manager reports the UI menu state, so hovering does not move the
    /// selection while another control state is active.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (gameObject.activeSelf == false)
        {
            return;  
        }
        
        if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.UIMENU)
        {
            return;
        }

        // Clearing the EventSystem selection drops any focus a Unity UI control still holds before
        // the controller redraws the highlight.
        EventSystem.current.SetSelectedGameObject(null);
        UISettingsController.SetNextIndexItemInTab(this);
        
        _controller.UpdateItemInTab();
        
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        
    }

    private void SetColor(Color color)
    {
        name.color = color;
        // The value text is tinted only when useTextValue is set and a value text is assigned.
        if (useTextValue)
        {
            if (value is null)
                return;
            
            value.color = color;
        }
    }
    
    private void TweenSelected(float endFade)
    {
        // SetUpdate(true) runs the fade on unscaled time, so it still animates when Time.timeScale
        // is zero.
        imageSelected.DOFade(endFade, duration).SetEase(_ease).SetUpdate(true);
    }

}
}
