namespace NORDEVEX
{
    /// <summary>
    /// Aiming modes. The settings store the index and read it back modulo the count, so the
    /// values run from 0 without gaps.
    /// </summary>
    public enum CharacterControlMode
    {
        PER_FRAME_SMOOTHER_MODE = 0,
        TWIN_STICK_MODE = 1,
    }
}
