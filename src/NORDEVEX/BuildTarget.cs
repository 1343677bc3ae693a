namespace NORDEVEX
{
    /// <summary>
    /// Which build this is; picks the condition manifest (main game or demo).
    /// </summary>
    public enum BuildTarget
    {
        Main = 0,
        Demo = 1
    }
}
