namespace NORDEVEX.UI
{
    /// <summary>
    /// Keyboard and gamepad navigation of the settings screen.
    /// </summary>
    public interface IUISettingsController
    {
        /// <summary>True while a row's dropdown is open and takes the input.</summary>
        bool IsControlElement { get; set; }
        void SwitchTab(UISettingScreenTabID tabID, bool useTween);
        void UpdateItemInTab();
        void UpdateCurrentItemsInTab();
        void OnHoverButtonBack();
    }
}
