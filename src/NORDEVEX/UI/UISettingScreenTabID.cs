namespace NORDEVEX.UI
{
    /// <summary>
    /// The settings tabs, in tab order: the value is the tab's index in the settings controller's
    /// list, and the name is the name of the tab's panel.
    /// </summary>
    public enum UISettingScreenTabID
    {
        GRAPHICS = 0,
        AUDIO = 1,
        GAMEPLAY = 2
    }
}
