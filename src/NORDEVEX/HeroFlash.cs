using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Flashes the hero's renderers in the flash colour when it is hurt, fading back out.
    /// </summary>
    public class HeroFlash : MonoBehaviour
    {
        private static readonly string FlashAmountProperty = "_FlashAmount";
        private static readonly string FlashColorProperty = "_FlashColor";

        [SerializeField] private Color flashColor = Color.white;
        [SerializeField] private float flashDuration = 0.15f;

        private Renderer[] _renderers = new Renderer[0];
        private float _amount;
        private Tween _tween;

        private void Awake()
        {
            _renderers = GetComponentsInChildren<Renderer>(true);
        }

        /// <summary>
        /// Shows the flash at full strength and fades it out over the flash duration.
        /// </summary>
        public void Flash()
        {
            _tween?.Kill();
            SetAmount(1f);
            _tween = DOTween.To(() => _amount, SetAmount, 0f, flashDuration);
        }

        /// <summary>
        /// Ends a flash at once.
        /// </summary>
        public void StopFlash()
        {
            _tween?.Kill();
            _tween = null;
            SetAmount(0f);
        }

        private void OnDestroy()
        {
            _tween?.Kill();
        }

        private void SetAmount(float amount)
        {
            _amount = amount;
            foreach (var meshRenderer in _renderers)
            {
                var material = meshRenderer ? meshRenderer.material : null;
                if (material)
                {
                    material.SetColor(FlashColorProperty, flashColor);
                    material.SetFloat(FlashAmountProperty, amount);
                }
            }
        }
    }
}
