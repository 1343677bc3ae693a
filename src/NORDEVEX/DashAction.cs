using System;
using System.Collections.Generic;
using DG.Tweening;
using TrailsFX;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// The hero's dash (the "Skill" button): the hero travels dashDistance in the direction it
    /// moves (or faces, when standing) over dashDuration, stopped at the edge of the room's layout,
    /// with its DashProvider trails shown meanwhile. The cooldown is the base's.
    /// </summary>
    public class DashAction : CharacterAction, IMovementUpdate
    {
        [SerializeField] private float dashDistance = 4f;
        [SerializeField] private float dashDuration = 0.2f;
        [SerializeField] private Ease dashEase = Ease.OutQuad;

        [Inject] private ICharacterActor _characterActor;
        [Inject] private ILevelLayoutProvider _levelLayoutProvider;

        private Transform _heroTransform;
        private HeroMovement _heroMovement;
        private readonly List<TrailEffect> _trailEffects = new List<TrailEffect>();
        private Tween _dashTween;

        /// <summary>
        /// Raised on every step of a dash that moves the hero.
        /// </summary>
        public event Action OnMovement;

        /// <summary>
        /// Takes the hero just loaded: its movement and its dash trails, switched off.
        /// </summary>
        public override void Setup()
        {
            base.Setup();
            StopDash();

            _heroTransform = _characterActor != null ? _characterActor.CharacterTransform : null;
            _heroMovement = _heroTransform ? _heroTransform.GetComponent<HeroMovement>() : null;
            _trailEffects.Clear();
            var dashProvider = _heroTransform ? _heroTransform.GetComponent<DashProvider>() : null;
            if (dashProvider)
            {
                _trailEffects.AddRange(dashProvider.TrailsEffects);
            }

            SetTrails(false);
        }

        public override bool IsActivable()
        {
            return _heroTransform && !_characterActor.IsMovementLocked;
        }

        public override bool IsCompleted()
        {
            return _dashTween == null;
        }

        protected override void OnActivate()
        {
            var direction = DashDirection();
            var progress = 0f;
            var travelled = 0f;

            SetTrails(true);
            var characterManager = CharacterManager.Instance;
            if (characterManager != null)
            {
                characterManager.PlayCharacterSound(CharacterSoundID.Dash);
            }

            _dashTween = DOTween.To(() => progress, x =>
                {
                    progress = x;
                    Step(direction * (dashDistance * (x - travelled)));
                    travelled = x;
                }, 1f, dashDuration)
                .SetEase(dashEase)
                .OnComplete(() =>
                {
                    _dashTween = null;
                    SetTrails(false);
                });
        }

        private void OnDestroy()
        {
            _dashTween?.Kill();
        }

        /// <summary>
        /// Moves the hero by the offset, kept inside the room's layout when it stands inside it.
        /// </summary>
        private void Step(Vector3 offset)
        {
            if (!_heroTransform)
            {
                return;
            }

            var from = _heroTransform.position;
            var to = KeepInsideRoom(from, from + offset);
            if ((to - from).magnitude <= 0f)
            {
                return;
            }

            _heroTransform.position = to;
            OnMovement?.Invoke();
        }

        /// <summary>
        /// The room's layout (x, z origin and width, depth) bounds the hero as its walls do. With
        /// no layout, or with the hero already outside it, the move is left as it is.
        /// </summary>
        private Vector3 KeepInsideRoom(Vector3 from, Vector3 to)
        {
            if (_levelLayoutProvider == null)
            {
                return to;
            }

            var layout = _levelLayoutProvider.GetLevelLayoutRect();
            if (layout.z <= 0f || layout.w <= 0f || !_levelLayoutProvider.IsWithinLevelLayout(from))
            {
                return to;
            }

            return new Vector3(Mathf.Clamp(to.x, layout.x, layout.x + layout.z), to.y,
                Mathf.Clamp(to.z, layout.y, layout.y + layout.w));
        }

        /// <summary>
        /// Where the hero runs, or where it faces when it stands still; flat on the ground.
        /// </summary>
        private Vector3 DashDirection()
        {
            var direction = _heroMovement && !_heroMovement.IsStationary ? _heroMovement.MoveDirection : _heroTransform.forward;
            direction.y = 0f;
            return direction.magnitude > 0f ? direction.normalized : Vector3.forward;
        }

        private void StopDash()
        {
            if (_dashTween != null)
            {
                _dashTween.Kill();
                _dashTween = null;
            }

            SetTrails(false);
        }

        private void SetTrails(bool active)
        {
            foreach (var trail in _trailEffects)
            {
                if (trail)
                {
                    trail.active = active;
                }
            }
        }
    }
}
