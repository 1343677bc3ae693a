/*
 * Parameterless void delegate type for simple callbacks.
 */
namespace NORDEVEX.UI
{
    public delegate void CallbackFun();
}
