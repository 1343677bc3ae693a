/*
 * Sets the reference resolution of the CanvasScaler on this object or a parent once, at Awake.
 * Width stays 3840 and height grows for screens taller than 16:9.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class CanvasScalerAdapter : MonoBehaviour
{
    public ResolutionMode ResolutionMode => ResolutionUtility.GetResolutionMode(new ScreenshotResolution(Screen.width, Screen.height));
    [SerializeField] float tolerance = .001f;
    void Awake()
    {
        var screenAspectRatio = (float) Screen.height / (float) Screen.width;
        // Height is 3840 times height/width, with 2160 as the floor. At 1920x1200 the ratio is
        // 0.625, so 2400; at 2560x1080 it is 1620, so 2160.
        var newHeight = Mathf.Max(3840 * screenAspectRatio, 2160);
        
        var canvasScaler = this.GetComponentInParent<CanvasScaler>();
        
        canvasScaler.referenceResolution = new Vector2(3840, newHeight);
    }
}
