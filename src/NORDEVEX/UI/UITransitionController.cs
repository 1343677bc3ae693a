/*
 * Plays a shader-driven screen transition by animating the "_Progress" float on a per-instance
 * copy of the target graphic's material from 0 to 1, then invokes a callback. The graphic starts
 * hidden because Awake calls CleanUp. TransitionIn enables it, and CleanUp hides it again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using NORDEVEX;

namespace NORDEVEX.UI
{
    public class UITransitionController : MonoBehaviour
    {
        [SerializeField] private Graphic targetGraphic;
        [SerializeField] private float transitionDuration = 0.2f;
        [SerializeField] private Ease transitionEase = Ease.Linear;
        private Material _instancedMaterial;

        private Material InstancedMaterial
        {
            get
            {
                // The material is cloned on first access and assigned back to the graphic, so
                // progress changes do not touch the shared material asset used by other graphics.
                if (_instancedMaterial == null)
                {
                    _instancedMaterial = Instantiate(targetGraphic.material);
                    targetGraphic.material = _instancedMaterial;
                }

                return _instancedMaterial;
            }
        }

        private void Awake()
        {
            if (targetGraphic.material == null)
            {
                // Only logs the problem and does not stop; later calls still go through
                // InstancedMaterial.
                Debug.LogError($"Target Graphic needs a material");
            }

            // Ensure we're starting in a clean state
            CleanUp();
        }

        public void TransitionIn(Action callbackAction)
        {
            // Reset transition properties
            InstancedMaterial.SetFloat("_Progress", 0);
            targetGraphic.enabled = true;
            
            // Animate progress from 0 to 1
            DOTween.To(() => 0f, value =>
                    {
                        // The getter always returns 0, so each call animates from 0 no matter
                        // where a previous transition stopped. This setter writes the tweened
                        // value every frame.
                        InstancedMaterial.SetFloat("_Progress", value);
                    }, 1f, transitionDuration)
                .SetEase(transitionEase)
                .OnComplete(() =>
                {
                    callbackAction?.Invoke();
                });
        }

        public void CleanUp()
        {
            targetGraphic.enabled = false;
        }
    }
}
