// Stand-in for UnityEngine.EventSystems.MoveDirection: the direction of a navigation move (those src/ names).
namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Up = 1,
        Down = 3,
        None = 4
    }
}
