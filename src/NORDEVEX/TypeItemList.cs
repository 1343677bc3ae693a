/*
 * Three item list kinds: None at 0, then Unlock and Lock.
 */
namespace NORDEVEX
{
    public enum TypeItemList
    {
        None,
        Unlock,
        Lock
    }
}
