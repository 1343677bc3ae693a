using System.Collections;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The hero's body: its death and revive sequences, and material settings on all of its
    /// renderers.
    /// </summary>
    public class Character : MonoBehaviour
    {
        [SerializeField] private float deathDuration = 1.5f;
        [SerializeField] private float reviveDelay = 1f;
        [SerializeField] private float reviveDuration = 1f;
        [SerializeField] private float reviveImmunityDuration = 2f;

        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Plays the death; the game over itself is handled by the game state.
        /// </summary>
        public IEnumerator Die()
        {
            SetAnimatorTrigger("Die");
            var characterManager = CharacterManager.Instance;
            if (characterManager != null)
            {
                characterManager.PlayCharacterSound(CharacterSoundID.Die);
            }

            yield return new WaitForSeconds(deathDuration);
        }

        /// <summary>
        /// Falls, waits, shows the revive effect, then has the character manager use up a
        /// revival (which runs Revive).
        /// </summary>
        public IEnumerator StartRevive()
        {
            SetAnimatorTrigger("Die");
            yield return new WaitForSeconds(reviveDelay);

            var characterManager = CharacterManager.Instance;
            if (characterManager == null)
            {
                yield break;
            }

            characterManager.SpawnVFXRevive(transform.position);
            characterManager.Revive();
        }

        /// <summary>
        /// Gets back up with full health and a moment of immunity, then gives control back.
        /// </summary>
        public IEnumerator Revive()
        {
            SetAnimatorTrigger("Revive");
            var characterManager = CharacterManager.Instance;
            if (characterManager != null)
            {
                characterManager.Health = characterManager.MaxHealth;
                characterManager.SetInvulnerability(reviveImmunityDuration, true, false);
            }

            yield return new WaitForSeconds(reviveDuration);

            if (characterManager != null)
            {
                characterManager.IsMovementLocked = false;
                characterManager.IsReviving = false;
                characterManager.EmitEventReviveUpdated();
            }
        }

        /// <summary>
        /// Turns a shader toggle on or off: the keyword of that name and its 0/1 value.
        /// </summary>
        public void SetMaterialProperty(string propertyName, bool value)
        {
            foreach (var material in Materials())
            {
                if (value)
                {
                    material.EnableKeyword(propertyName);
                }
                else
                {
                    material.DisableKeyword(propertyName);
                }

                material.SetFloat(propertyName, value ? 1f : 0f);
            }
        }

        public void SetMaterialProperty(string propertyName, float value)
        {
            foreach (var material in Materials())
            {
                material.SetFloat(propertyName, value);
            }
        }

        public void SetMaterialProperty(string propertyName, Color value)
        {
            foreach (var material in Materials())
            {
                material.SetColor(propertyName, value);
            }
        }

        private System.Collections.Generic.IEnumerable<Material> Materials()
        {
            foreach (var meshRenderer in GetComponentsInChildren<Renderer>(true))
            {
                foreach (var material in meshRenderer.materials)
                {
                    if (material)
                    {
                        yield return material;
                    }
                }
            }
        }

        private void SetAnimatorTrigger(string trigger)
        {
            if (_animator)
            {
                _animator.SetTrigger(trigger);
            }
        }
    }
}
