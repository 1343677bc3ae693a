using System;

namespace NORDEVEX
{
    /// <summary>
    /// Something that moves the hero by itself (a dash, for example) and says when it does.
    /// </summary>
    public interface IMovementUpdate
    {
        event Action OnMovement;
    }
}
