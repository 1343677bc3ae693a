/*
 * Plays the dust particle system while the HeroMovement on the same object is moving and stops it
 * once the hero is stationary.
 */
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Kicks up dust behind the hero while it moves.
    /// </summary>
    public class DustTrailEmitter : MonoBehaviour
    {
        [SerializeField] private ParticleSystem dustParticles;

        private HeroMovement _movement;
        /// <summary>
        /// Last state sent to the particles, so Play and Stop are called only on a change rather
        /// than every frame.
        /// </summary>
        private bool _emitting;

        private void Awake()
        {
            _movement = GetComponent<HeroMovement>();
            if (dustParticles == null)
            {
                dustParticles = GetComponentInChildren<ParticleSystem>();
            }
        }

        private void Update()
        {
            // Without a HeroMovement the hero counts as not moving, so no dust is played.
            var moving = _movement && !_movement.IsStationary;
            if (moving == _emitting || !dustParticles)
            {
                return;
            }

            _emitting = moving;
            if (_emitting)
            {
                dustParticles.Play();
            }
            else
            {
                dustParticles.Stop();
            }
        }
    }
}
