using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The key guide shown over the start area for the first few visits. It removes itself after
    /// its display time or at the first button press, whichever comes first.
    /// </summary>
    public class UIKeyGuideController : MonoBehaviour
    {
        [SerializeField] private float displayDuration = 6f;
        /// <summary>Presses in the first moments do not close the guide.</summary>
        [SerializeField] private float minimumDisplayDuration = 1f;

        private float _elapsed;

        private void Update()
        {
            _elapsed += Time.unscaledDeltaTime;
            bool pressed = _elapsed >= minimumDisplayDuration && UIGetInputRewired.Instance != null && UIGetInputRewired.Instance.GetAnyButton();
            if (_elapsed >= displayDuration || pressed)
            {
                Destroy(gameObject);
            }
        }
    }
}
