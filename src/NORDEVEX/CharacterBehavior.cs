using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A scripted trait of a character, told when a run is ready, when the hero and its weapons
    /// are set up, and when the run ends. Each hook does nothing unless a behaviour overrides it.
    /// </summary>
    public abstract class CharacterBehavior : ScriptableObject
    {
        /// <summary>
        /// Called for each behaviour of the current character when a run starts.
        /// </summary>
        public virtual void OnRunReady(IGameStateProvider stateProvider, IUnlockStatusProvider unlockStatusProvider,
            ICharacterStatProvider characterStatProvider, ICharacterActor characterActor)
        {
        }

        /// <summary>
        /// Called once the character's starting items and weapons are in place.
        /// </summary>
        public virtual void OnCharacterAndWeaponsReady(ICharacterActor characterActor)
        {
        }

        /// <summary>
        /// Called for each behaviour of the current character when the run ends.
        /// </summary>
        public virtual void OnRunEnd(IGameStateProvider stateProvider)
        {
        }
    }
}
