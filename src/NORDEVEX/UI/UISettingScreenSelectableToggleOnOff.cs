/*
 * Colors a pair of on/off labels: Show gives both the selected colors and Hide gives both the
 * unselected colors. The Color32 defaults only apply until the inspector overrides them.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISettingScreenSelectableToggleOnOff : MonoBehaviour
    {
        [Space(10)]
        [SerializeField] private TextMeshProUGUI on;
        [SerializeField] private TextMeshProUGUI off;
        [SerializeField] private Color UnSelectedColorToggleOn = new Color32(109, 101, 72, 255);
        [SerializeField] private Color UnSelectedColorToggleOff = new Color32(132, 132, 132, 255);

        [Space(10)]
        [SerializeField] private Color selectedColorToggleOn = new Color32(245, 231, 136, 255);
        [SerializeField] private Color selectedColorToggleOff = new Color32(255, 255, 255, 255);

        public void Show()
        {
            on.color = selectedColorToggleOn;
            off.color = selectedColorToggleOff;
        }

        public void Hide()
        {
            on.color = UnSelectedColorToggleOn;
            off.color = UnSelectedColorToggleOff;
        }
    }
}
