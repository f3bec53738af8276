/*
 * Application-level command codes. Values are explicit only up to NotifyBlockedApps = 11, so no
 * member holds 2, 3, 5 or 7. Every member after it counts on by position from 11.
 */
namespace ValriRex.Common.Commands
{
    /// <summary>
    /// To set value to application
    /// </summary>
    public enum AppCommandType
    {
        None = 0,
        Close,
        GetMachineInfo = 4,
        OpenKeyAssignment = 6,
        ApplyPreset = 8,
        RebootComputer,
        ReloadDevices,
        NotifyBlockedApps = 11,
        ShowDownloadAPODriverDialog,
        SetWindowVisible,
        ShowColorPicker,
        SetWindowNormal,
        CheckConnection,
        CheckInterferingSoftware,
        KillInterferingSoftware,
        CheckSecureBootStatus,

        /// <summary>
        /// Counting on from NotifyBlockedApps = 11, this member is 20 and the UWP block is 25 to
        /// 27. Inserting a member anywhere above shifts these numbers.
        /// </summary>
        RequestWin32_RecorderShow,
        RequestWin32_RecorderSave,
        RequestWin32_RecorderDeleteFrames,
        RequestWin32_RecorderDeleteProfile,
        RequestWin32_RecorderResetProfile,

        RequestUWP_RecorderSaveShow,
        RequestUWP_NormalWindow,
        RequestUWP_SyncScreenMirror
    }

}
