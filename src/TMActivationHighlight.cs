/*
 * Tints targetText with highlightColor while the pointer is over this UI element and sets it to
 * defaultColor when the pointer leaves.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TMActivationHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TextMeshProUGUI targetText;
    [SerializeField] private Color defaultColor;
    [SerializeField] private Color highlightColor;
    public void OnPointerEnter(PointerEventData eventData)
    {
        targetText.color = highlightColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        targetText.color = defaultColor;
    }
}
