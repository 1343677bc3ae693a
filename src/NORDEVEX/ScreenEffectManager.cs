/*
 * Plays full-screen transitions by animating SCPE post-processing components found in two volumes'
 * profiles. A Transition component's progress is tweened from 0 to 1 using a configured gradient
 * texture, and Overlay intensities are tweened up for fade-in and down for fade-out. Each effect's
 * texture, easing and duration come from the effects list, matched by TransitionEffect ID.
 * Components are fetched once in Awake. The caller's callback runs when the tween completes, and
 * volumeIndex picks the overlay: 0 for the first volume, any other value for the second.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

namespace NORDEVEX
{
    [AutoContainerRegister]
    public class ScreenEffectManager : MonoBehaviour, ITransitionManager
    {
        [Serializable]
        public class TransitionEffectConfiguration
        {
            public TransitionEffect effectID;
            public Texture2D texture;
            public Ease easing;
            public float duration;
        }

        [SerializeField]
        private Volume _targetVolume;
        [SerializeField]
        private Volume _secondTargetVolume;
        [SerializeField]
        private List<TransitionEffectConfiguration> effects;
        /// <summary>
        /// This guard makes repeated Initialization calls return without fetching the components
        /// again.
        /// </summary>
        private bool _initialized;
        private SCPE.Transition _transition;
        private SCPE.Overlay _overlay;
        private SCPE.Overlay _overlaySecond;
        private bool _isTransitionIn;

        #region Monobehaviour Methods
        private void Awake()
        {
            Initialization();
        }
        #endregion

        #region Public Methods

        private void Initialization()
        {
            if (_initialized) return;
            _initialized = true;
            _targetVolume.profile.TryGet(out _transition);
            _targetVolume.profile.TryGet(out _overlay);
            _secondTargetVolume.profile.TryGet(out _overlaySecond);

            // A missing component is only logged here.
            if(_transition == null)
            {
                Debug.LogError("Transition Component not found");
            }
            if (_overlay == null || _overlaySecond == null)
            {
                Debug.LogError("Overlay Component not found");
            }
        }

        public void TransitionIn(TransitionEffect effectID, int volumeIndex, Action callbackAction)
        {
            // FadeIn goes to the overlay path and uses volumeIndex. All other IDs animate the
            // Transition component and ignore volumeIndex.
            if(effectID == TransitionEffect.FadeIn)
            {
                FadeIn(volumeIndex, callbackAction);
                return;
            }

            // Find returns the first matching entry. If the effect is not configured, a warning is
            // logged and the callback is never invoked.
            TransitionEffectConfiguration config = effects.Find(x => x.effectID == effectID);
            if(config == null)
            {
                Debug.LogWarning("Effect not configured " + effectID);
                return;
            }
            // Progress is reset and the texture set before the tween, so the wipe starts from
            // uncovered with the right gradient.
            _transition.progress.Override(0);
            _transition.gradientTex.Override(config.texture);

            DOTween.To(() => 0f, value =>
            {
                _transition.progress.Override(value); // Gunakan nilai langsung, bukan durasi
            }, 1f, config.duration)
                .SetEase(config.easing).OnComplete(() => 
                {
                    callbackAction?.Invoke();
                });
            _isTransitionIn = true;
        }

        private void FadeIn(int volumeIndex, Action callbackAction)
        {
            TransitionEffectConfiguration config = effects.Find(x => x.effectID == TransitionEffect.FadeIn);
            if (config == null)
            {
                Debug.LogWarning("Effect not configured: FadeIn ");
                return;
            }

            // 0 selects the first volume's overlay, and any other value, such as 1 or 5, selects
            // the second.
            SCPE.Overlay targetOverlay = volumeIndex == 0 ? _overlay : _overlaySecond;
            targetOverlay.intensity.Override(0);

            DOTween.To(() => 0f, value =>
            {
                targetOverlay.intensity.Override(value);
            }, 1f, config.duration)
                .SetEase(config.easing).OnComplete(() =>
                {
                    callbackAction?.Invoke();
                });
        }

        public void TransitionOut(int volumeIndex, Action callbackAction)
        {
            // If no FadeOut entry exists, the method returns without invoking the callback.
            TransitionEffectConfiguration config = effects.Find(x => x.effectID == TransitionEffect.FadeOut);
            if (config == null)
            {
                Debug.LogWarning("Effect not configured: Fadeout ");
                return;
            }
            // Transition progress is reset to 0 first so a finished wipe no longer covers the
            // screen, and then the overlay fades from 1 to 0.
            _transition.progress.Override(0);
            SCPE.Overlay targetOverlay = volumeIndex == 0 ? _overlay : _overlaySecond;
            targetOverlay.intensity.Override(1);

            DOTween.To(() => 1f, value =>
            {
                targetOverlay.intensity.Override(value);// Gunakan nilai langsung, bukan durasi
            }, 0f, config.duration)
                .SetEase(config.easing).OnComplete(() => {
                    callbackAction?.Invoke();
                });
        }

        #endregion

    }
}
