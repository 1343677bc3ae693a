namespace NORDEVEX
{
    /// <summary>
    /// The configured transition effects of the screen effect manager.
    /// </summary>
    public enum TransitionEffect
    {
        FadeIn = 0,
        FadeOut = 1,
        Fade = 2,
        Slash = 3,
        CircleRipple = 4,
        BlackImage = 5
    }
}
