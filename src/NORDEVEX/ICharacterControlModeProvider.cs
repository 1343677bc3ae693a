using System;

namespace NORDEVEX
{
    /// <summary>
    /// The aiming mode chosen in the settings, and its changes.
    /// </summary>
    public interface ICharacterControlModeProvider
    {
        event Action eventControlModeUpdated;
        CharacterControlMode CharacterControlMode { get; }
        bool IsTwinStickMode { get; }
    }
}
