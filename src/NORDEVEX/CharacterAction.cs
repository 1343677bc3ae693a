using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An action the hero triggers with a button (see CharacterActionID). The base keeps the
    /// cooldown: activating starts it, reloading clears it. Subclasses do the action and say
    /// when it is over.
    /// </summary>
    public abstract class CharacterAction : MonoBehaviour
    {
        [SerializeField] protected float cooldown;

        private float _cooldownEndTime;

        /// <summary>
        /// Set by the character manager from the action's definition.
        /// </summary>
        public CharacterActionID ActionID { get; set; }

        /// <summary>
        /// Called once the action is injected, each time a character is loaded.
        /// </summary>
        public virtual void Setup()
        {
            _cooldownEndTime = 0f;
        }

        /// <summary>
        /// Whether the action may be used right now, apart from its cooldown and completion.
        /// </summary>
        public virtual bool IsActivable()
        {
            return true;
        }

        /// <summary>
        /// False while the action is still running.
        /// </summary>
        public abstract bool IsCompleted();

        public bool IsInCooldown()
        {
            return Time.time < _cooldownEndTime;
        }

        public void Activate()
        {
            _cooldownEndTime = Time.time + cooldown;
            OnActivate();
        }

        /// <summary>
        /// Makes the action available again at once.
        /// </summary>
        public virtual void Reload()
        {
            _cooldownEndTime = 0f;
        }

        protected abstract void OnActivate();
    }
}
