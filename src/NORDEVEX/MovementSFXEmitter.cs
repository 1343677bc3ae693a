using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Plays the hero's footstep sound at a steady interval while it moves.
    /// </summary>
    public class MovementSFXEmitter : MonoBehaviour
    {
        [SerializeField] private GameSoundID footstepSound;
        [SerializeField] private float stepInterval = 0.35f;

        [Inject] private ISoundPlayer _soundPlayer;

        private HeroMovement _movement;
        private float _stepTimer;

        private void Awake()
        {
            _movement = GetComponent<HeroMovement>();
        }

        private void Update()
        {
            if (!_movement || _movement.IsStationary)
            {
                // The first step sounds as soon as the hero starts moving again.
                _stepTimer = 0f;
                return;
            }

            _stepTimer -= Time.deltaTime;
            if (_stepTimer > 0f)
            {
                return;
            }

            _stepTimer = stepInterval;
            _soundPlayer?.PlayThrottledSFXSound(footstepSound);
        }
    }
}
