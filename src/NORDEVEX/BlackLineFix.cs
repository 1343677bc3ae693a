/*
 * Sets the parent canvas scaler to 3840 wide, with a height that follows the screen aspect but
 * never goes below 2160. This rect then takes that height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX
{
    public class BlacklineFix : MonoBehaviour
    {
        private void Start()
        {
            var canvasScaler = GetComponentInParent<CanvasScaler>();
            // Example: a 2560x1600 screen gives 3840*1600/2560 = 2400. A 1920x1080 screen gives
            // exactly 2160.
            canvasScaler.referenceResolution = new Vector2(3840, Mathf.Max(3840f * Screen.height / Screen.width, 2160f));

            GetComponent<RectTransform>().sizeDelta = new Vector2(0, canvasScaler.referenceResolution.y); 
        }
    }
}
