// Stand-in for MoreMountains.Tools.MMProgressBar (Feel): a bar that keeps its 0-1 progress; draws nothing.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMProgressBar : MonoBehaviour
    {
        [SerializeField] private float _barProgress;

        /// <summary>There is no bar image to set up: the bar shows its kept progress.</summary>
        public void Initialization()
        {
        }

        public void UpdateBar01(float normalizedValue) => _barProgress = Mathf.Clamp01(normalizedValue);
    }
}
