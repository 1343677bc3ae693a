namespace NORDEVEX.UI
{
    /// <summary>
    /// Kinds of controller prompt; Unlock is another name of UnLock.
    /// </summary>
    public enum TypeUIControllerButton
    {
        X = 0,
        Switch = 1,
        Navigative = 2,
        Lock = 3,
        UnLock = 4,

        Unlock = UnLock
    }
}
