namespace ValriRex.Model
{
    public enum WindowsShortcutType
    {
        /// <summary>
        /// None is 0; inserting a member renumbers every later one.
        /// </summary>
        None = 0,
        Copy,
        Cut,
        Paste,
        Undo,
        ShowDesktop,
        SwitchApps,
        CycleApps,
        CloseApps,
        LaunchTaskManager,
        OpenSystemUtilitySettingMenu
    }
}
