/*
 * Transform property kinds; Postion is an alias equal to Position, which is 0.
 */
namespace NORDEVEX.UI
{
    public enum TypeConfig
    {
        Position,
        Scale,
        Rotation,
        Postion = Position
    }
}
