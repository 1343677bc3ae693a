/*
 * Drives the intensity and size of a Danger post-processing override from the player's health
 * ratio, tweening between values on each health update. Initialization looks up the override in
 * the assigned volume profile, and it subscribes to the health and master-state events only when
 * the override is found. Every master-state change resets both parameters to zero and the ratio to
 * full.
 */
using DG.Tweening;
using SCPE;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIDanger : MonoBehaviour
    {
        private bool _initialized;
        
        /// <summary>
        /// When false, health updates are ignored and the overlay keeps its last values.
        /// </summary>
        [SerializeField] private bool enableDangerOverlay;
        [SerializeField] private Volume _targetVolume;
        
        [SerializeField] private Vector2 intensityRemapRange = new Vector2(0f, 0.15f);
        [SerializeField] private Vector2 sizeRemapRange      = new Vector2(0f, 0.6f);
        [SerializeField] private InterporlationEases remapEase;
        
        [Header("Tween Configure")]
        [SerializeField] private float tweenDuration      = 0.15f;
        [SerializeField] private Ease  tweenEase          = Ease.OutQuad;
        /// <summary>
        /// Minimum gap between a tween's start ratio and end ratio, so even a small health change
        /// produces a visible pulse.
        /// </summary>
        [SerializeField] private float tweenMinDistance   = 0.2f;
        
        private ICharacterStatProvider _characterStatProvider;
        private FSM.MasterGameStateMachine _masterStateMachine;
        
        private Tween _tween;
        
        /// <summary>
        /// The ratio the next tween starts from. It follows the tween's current value, so an
        /// interrupting update resumes from what is on screen.
        /// </summary>
        private float _fromRatio;
        private bool  _isValid;
        
        Danger _danger;
        
        private void Awake()
        {
            Initialization();
        }

        private void Initialization()
        {
            if(_initialized) return;
            _initialized = true;
            
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<FSM.MasterGameStateMachine>();
                        
            _targetVolume.profile.TryGet<Danger>(out _danger);
            
            _isValid = _danger != null;

            if (_isValid)
            {
                _characterStatProvider.eventCharacterHealthUpdated += HandleHealthUpdated;
                _masterStateMachine.OnStateChange += HandleMasterGameStateDidChange;

                _fromRatio = 1f;
            }
        }

        private void HandleMasterGameStateDidChange(FSM.MasterGameState masterGameState)
        {
            Reset();
        }

        private void Reset()
        {
            if (_danger != null)
            {
                if (_tween != null)
                {
                    _tween.Kill();
                    _tween = null;
                }
                _danger.intensity.Override(0f);
                _danger.size.Override(0f);
                _fromRatio = 1f;
            }
        }

        private void HandleHealthUpdated()
        {
            if (!enableDangerOverlay)
                return;

            if (_tween != null)
            {
                _tween.Kill();
                _tween = null;
            }

            // A non-positive MaxHealth counts as full health, which avoids dividing by zero.
            float toRatio =
                Mathf.Clamp01(_characterStatProvider.MaxHealth <= 0f
                    ? 1f
                    : _characterStatProvider.Health / _characterStatProvider.MaxHealth);
            
            // Example: at 0.5 health after a finished tween, _fromRatio becomes max(0.5, 0.5 +
            // 0.2) = 0.7, so the overlay swings from 0.7 back down to 0.5.
            _fromRatio = Mathf.Clamp01(Mathf.Max(_fromRatio, toRatio + tweenMinDistance));

            // The getter reads this copy because the setter overwrites _fromRatio on every step.
            float tmpFromRatio = _fromRatio;
            
            _tween = DOTween
                .To(
                    () => tmpFromRatio,
                    (x) =>
                    {
                        float tValue = InterpolationKit.Ease(remapEase, x);
                        // Lerp runs from the .y end to the .x end, so with the default ranges an
                        // eased value of 0 gives intensity 0.15 and size 0.6, and an eased value
                        // of 1 gives 0 for both.
                        float newIntensity = Mathf.Lerp(intensityRemapRange.y, intensityRemapRange.x , tValue);
                        float newSize = Mathf.Lerp(sizeRemapRange.y, sizeRemapRange.x , tValue);
                        
                        _fromRatio = x;
                        
                        _danger.intensity.Override(newIntensity);
                        _danger.size.Override(newSize);
                    },
                    toRatio,
                    tweenDuration
                )
                .SetEase(tweenEase)
                .OnComplete(() =>
                {
                    // A killed tween never reaches this callback, so _fromRatio then keeps the
                    // last value the setter wrote.
                    _tween = null;
                    _fromRatio = toRatio;
                });
        }
    }
}
