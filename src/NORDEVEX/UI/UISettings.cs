/*
 * Root component of the settings screen. It owns the Back button: clicking it plays the back
 * button's feedback and then asks the game manager to hide the settings. It also provides the
 * helper the option rows use to enable or disable their left and right arrow buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI {
public class UISettings : UIScreenBase
{
    [SerializeField] private Button btnBack;
    
    private UISettingsHoverButtonBack _hoverButtonBack;

    /// <summary>
    /// Looked up from the Back button on first access and cached after that.
    /// </summary>
    public UISettingsHoverButtonBack HoverButtonBack
    {
        get
        {
            if (_hoverButtonBack == null)
            {
                _hoverButtonBack = btnBack.GetComponent<UISettingsHoverButtonBack>();
            }
            
            return _hoverButtonBack;
        }
    }

    #region Static

    /// <summary>
    /// Left is disabled on the first index and right on the last. For example, with maxNumber 2,
    /// index 0 disables left only and index 1 disables right only.
    /// </summary>
    public static void SetVisibleButton(int currentNumber, int maxNumber, Button left, Button right)
    {
        left.interactable = currentNumber != 0;
        right.interactable = currentNumber != maxNumber - 1;
    }

    #endregion
    
    #region MONOBEHAVIOUR
    private void Start()
    {
        btnBack.onClick.AddListener(() =>
        {
            // Reads through the property, so the component is looked up on first use.
            HoverButtonBack.OnFeedback(() =>
            {
                TAGameManager.Instance.HideUISettings();
            });
        });
    }
    #endregion
    
    #region UIScreenBase

    public void HideSelf()
    {
        gameObject.SetActive(false);
    }

    public void ShowSelf()
    {
        gameObject.SetActive(true);
    }

    public bool IsShown()
    {
        return gameObject.activeSelf;
    }

    #endregion
}
}
