/*
 * Enum of button roles; NotDefined is 0, the value an unset field holds.
 */
namespace ETFXPEL
{
    public enum ButtonTypes
    {
        NotDefined,
        Previous,
        Next
    }
}
