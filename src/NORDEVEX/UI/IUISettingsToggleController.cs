namespace NORDEVEX.UI
{
    /// <summary>
    /// A settings row that the keyboard or gamepad steers: left/right change its value, Select
    /// acts on it (opens its dropdown).
    /// </summary>
    public interface IUISettingsToggleController
    {
        void Next();
        void Previous();
        /// <summary>indexItem is the row's index in its tab.</summary>
        void Action(int indexItem);
    }
}
