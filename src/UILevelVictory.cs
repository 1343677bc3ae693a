/*
 * Shows and hides a victory panel, replaying its DOTween appear animation each time the panel is
 * shown.
 */
using NORDEVEX.UI;
using UnityEngine;

public class UILevelVictory : MonoBehaviour
{
    [SerializeField] private Transform tfVictory;
    [SerializeField] private DG.Tweening.DOTweenAnimation tweenAppearAnimation;
    
    // Start is called before the first frame update
    void Start()
    {
        tfVictory.gameObject.SetActive(false);
    }

    public void Show()
    {
        // Rewinding first makes the animation restart from its initial state instead of resuming.
        tweenAppearAnimation.DORewind();
        
        tfVictory.gameObject.SetActive(true);

        tweenAppearAnimation.DOPlay();
    }

    public void Hide()
    {
        tfVictory.gameObject.SetActive(false);
    }
}
