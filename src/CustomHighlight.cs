/*
 * Switches an element between a mouse highlight and a controller highlight, and fades the
 * controller highlight's Image with DOTween.
 */
using UnityEngine;
using DuloGames.UI;
using DG.Tweening;
using UnityEngine.UI;

public class CustomHighlight : MonoBehaviour
{
    [SerializeField] private GameObject highlightUsingMouse;
    [SerializeField] private GameObject highlightUsingController;
    [SerializeField] private UIHighlightTransition highlightTransition;

    public void UpdateHighlight(bool isHighlight)
    {
        // Both the mouse object and the transition must be assigned, otherwise nothing changes at
        // all.
        if (highlightUsingMouse == null || highlightTransition == null)
        {
            return;
        }
        highlightTransition.enabled = isHighlight;
        highlightUsingMouse.gameObject.SetActive(isHighlight);
        // Mouse highlighting hides the controller frame whether it is turning on or off.
        if (highlightUsingController)
        {
            highlightUsingController.gameObject.SetActive(false);
        }
    }

    public void UpdateHighlightController(bool isHighlight)
    {
        if (highlightUsingController == null)
        {
            return;
        }
        highlightUsingController.SetActive(isHighlight);
    }

    public void TransitionHover(float end, float duration, Ease hoverEase)
    {
        highlightUsingController.GetComponent<Image>().DOFade(end, duration)
            .SetEase(hoverEase);
    }
}
