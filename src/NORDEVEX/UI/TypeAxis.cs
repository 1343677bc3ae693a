/*
 * Axis choice: None at 0, then X, Y and Z at 1 to 3.
 */
namespace NORDEVEX.UI
{
    public enum TypeAxis
    {
        None,
        X,
        Y,
        Z
    }
}
