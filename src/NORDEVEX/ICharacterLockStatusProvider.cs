/*
 * Answers whether a character slot or a character archetype is unlocked.
 */
namespace NORDEVEX
{
    public interface ICharacterLockStatusProvider
    {
        bool IsSlotUnlocked(CharacterData characterData);
        bool IsArchetypeUnlocked(CharacterArchetypeData slotArchetypeData);
    }
}
