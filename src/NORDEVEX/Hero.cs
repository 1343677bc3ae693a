/*
 * Runs the hero's look and immunity state. SetImmunity starts a countdown that Update ticks each
 * frame. While it runs, Update repeats the immunity curves over cycles of the length set by
 * Initialize and writes their values to every cached renderer's material until the timer runs out.
 * Permanent immunity only counts toward IsInvulnerability and never starts the flicker. Dissolve
 * and light fades run through DOTween, each replacing any running tween of its kind, and OnDestroy
 * kills both. Renderers are cached in Awake and again once the character's look is applied, so
 * material writes reach the current model.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The hero object: immunity (timed or permanent) with its flicker, fading the character and
    /// its light in and out, and the point the camera tracks.
    /// </summary>
    public class Hero : MonoBehaviour
    {
        private static readonly string FlickerColorProperty = "_FlickerColor";
        private static readonly string ImmunityIntensityProperty = "_ImmunityIntensity";
        private static readonly string DissolveProperty = "_Dissolve";

        [SerializeField] private Transform cameraTrackingTarget;
        [SerializeField] private Light heroLight;
        [SerializeField] private float lightIntensity = 1f;
        [SerializeField] private float lightFadeDuration = 0.5f;
        [SerializeField] private float characterFadeDuration = 0.5f;

        private AnimationCurve _immunityCurve;
        private AnimationCurve _immunityFlickerCurve;
        /// <summary>
        /// Length in seconds of one flicker cycle; Initialize replaces a non-positive value with 1.
        /// </summary>
        private float _immuneTotalTime = 1f;
        private Color _flickerColor = Color.white;

        /// <summary>
        /// Seconds of timed immunity left; Update counts it down and stops at 0.
        /// </summary>
        private float _immunityTimer;
        private float _immunityElapsed;
        private bool _immunityFlash;
        private bool _permanentImmunity;

        private Renderer[] _renderers = new Renderer[0];
        private float _dissolve;
        private Tween _fadeTween;
        private Tween _lightTween;
        private CharacterData _characterData;

        /// <summary>
        /// Immunity VFX intensity over one flicker cycle (0..1).
        /// </summary>
        public AnimationCurve SetImmunityAnimationCurve
        {
            set => _immunityCurve = value;
        }

        /// <summary>
        /// Flicker colour strength over one flicker cycle (0..1).
        /// </summary>
        public AnimationCurve SetImmunityFlickerAnimationCurve
        {
            set => _immunityFlickerCurve = value;
        }

        /// <summary>
        /// Immune until cleared, whatever the timer says.
        /// </summary>
        public bool PermanentImmunity
        {
            get => _permanentImmunity;
            set => _permanentImmunity = value;
        }

        public bool IsInvulnerability => _permanentImmunity || _immunityTimer > 0f;

        public CharacterData CharacterData => _characterData;

        private void Awake()
        {
            if (heroLight == null)
            {
                heroLight = GetComponentInChildren<Light>();
            }

            CacheRenderers();
        }

        /// <summary>
        /// Sets how long one flicker cycle lasts and its colour.
        /// </summary>
        public void Initialize(float immuneTotalTime, Color flickerColor)
        {
            // The cycle position in Update divides by this length, so only a positive length is
            // kept; any other value becomes one second.
            _immuneTotalTime = immuneTotalTime > 0f ? immuneTotalTime : 1f;
            _flickerColor = flickerColor;
            SetImmunity(0f, false);
        }

        /// <summary>
        /// Makes the hero immune for the duration (0 ends it), flickering when flash is set.
        /// </summary>
        public void SetImmunity(float duration, bool flash = true)
        {
            _immunityTimer = Mathf.Max(0f, duration);
            _immunityElapsed = 0f;
            // A zero duration never flashes, and a cleared flash also clears the look at once so
            // no flicker value stays on the materials.
            _immunityFlash = flash && _immunityTimer > 0f;
            if (!_immunityFlash)
            {
                ApplyImmunityLook(0f, 0f);
            }
        }

        public void PostSelectInitialization(CharacterData characterData)
        {
            _characterData = characterData;
            _permanentImmunity = false;
            SetImmunity(0f, false);
            SetDissolve(0f);
        }

        /// <summary>
        /// Called once the character's look is applied; picks up its renderers.
        /// </summary>
        public void PostEnterGameInitialization()
        {
            CacheRenderers();
            // The freshly cached renderers get the current dissolve and no immunity look, since
            // earlier writes went to the previous model's materials.
            SetDissolve(_dissolve);
            ApplyImmunityLook(0f, 0f);
        }

        /// <summary>
        /// Dissolves the character out, then calls back.
        /// </summary>
        public void FadeCharacter(Action completeCallback)
        {
            TweenDissolve(1f, completeCallback);
        }

        /// <summary>
        /// Brings the character back in, then calls back.
        /// </summary>
        public void ShowCharacter(Action completeCallback)
        {
            TweenDissolve(0f, completeCallback);
        }

        public void ShowLight()
        {
            if (!heroLight)
            {
                return;
            }

            // Killing the running tween first stops a fade-out from completing and disabling the
            // light after it has been shown again.
            _lightTween?.Kill();
            heroLight.enabled = true;
            _lightTween = heroLight.DOIntensity(lightIntensity, lightFadeDuration);
        }

        public void FadeLight()
        {
            if (!heroLight)
            {
                return;
            }

            _lightTween?.Kill();
            // The light is captured so the completion disables the light that was faded, and skips
            // it if that light has been destroyed meanwhile.
            var fadedLight = heroLight;
            _lightTween = heroLight.DOIntensity(0f, lightFadeDuration).OnComplete(() =>
            {
                if (fadedLight)
                {
                    fadedLight.enabled = false;
                }
            });
        }

        public Vector3 CameraTrackingPosition()
        {
            // Without a tracking target the camera follows the hero's own transform.
            return cameraTrackingTarget ? cameraTrackingTarget.position : transform.position;
        }

        public Vector3 CameraTrackingForward()
        {
            return cameraTrackingTarget ? cameraTrackingTarget.forward : transform.forward;
        }

        public Quaternion CameraTrackingRotation()
        {
            return cameraTrackingTarget ? cameraTrackingTarget.rotation : transform.rotation;
        }

        private void Update()
        {
            if (_immunityTimer <= 0f)
            {
                return;
            }

            _immunityTimer -= Time.deltaTime;
            _immunityElapsed += Time.deltaTime;
            // Crossing zero in this frame ends the immunity and clears the look; the timer is
            // clamped to 0 so IsInvulnerability turns false.
            if (_immunityTimer <= 0f)
            {
                _immunityTimer = 0f;
                _immunityFlash = false;
                ApplyImmunityLook(0f, 0f);
                return;
            }

            if (_immunityFlash)
            {
                // The curves describe one cycle of immuneTotalTime seconds, repeated.
                var cycle = (_immunityElapsed % _immuneTotalTime) / _immuneTotalTime;
                var vfx = _immunityCurve != null ? _immunityCurve.Evaluate(cycle) : 1f;
                var flicker = _immunityFlickerCurve != null ? _immunityFlickerCurve.Evaluate(cycle) : 0f;
                ApplyImmunityLook(vfx, flicker);
            }
        }

        private void OnDestroy()
        {
            _fadeTween?.Kill();
            _lightTween?.Kill();
        }

        private void TweenDissolve(float target, Action completeCallback)
        {
            // Only one fade runs at a time; a killed fade does not call its callback.
            _fadeTween?.Kill();
            if (characterFadeDuration <= 0f)
            {
                // With no fade duration the value is set and the callback runs right away, before
                // this method returns.
                SetDissolve(target);
                completeCallback?.Invoke();
                return;
            }

            // The tween starts from the current dissolve, so a fade interrupted midway continues
            // from where it stopped.
            _fadeTween = DOTween.To(() => _dissolve, SetDissolve, target, characterFadeDuration)
                .OnComplete(() => completeCallback?.Invoke());
        }

        private void SetDissolve(float value)
        {
            _dissolve = value;
            foreach (var meshRenderer in _renderers)
            {
                if (!meshRenderer)
                {
                    continue;
                }

                // Reading material gives this renderer its own instance, so the value does not
                // change other objects sharing the asset.
                var material = meshRenderer.material;
                if (material)
                {
                    material.SetFloat(DissolveProperty, value);
                }

                // A fully dissolved character is not drawn at all.
                meshRenderer.enabled = value < 1f;
            }
        }

        private void ApplyImmunityLook(float intensity, float flicker)
        {
            // Every channel, alpha included, scales by flicker: 0 gives a fully transparent black
            // and 1 the full flicker colour.
            var color = new Color(_flickerColor.r * flicker, _flickerColor.g * flicker, _flickerColor.b * flicker,
                _flickerColor.a * flicker);
            foreach (var meshRenderer in _renderers)
            {
                var material = meshRenderer ? meshRenderer.material : null;
                if (material)
                {
                    material.SetFloat(ImmunityIntensityProperty, intensity);
                    material.SetColor(FlickerColorProperty, color);
                }
            }
        }

        private void CacheRenderers()
        {
            _renderers = GetComponentsInChildren<Renderer>(true);
        }
    }
}
