/*
 * Shortcut actions for audio, media playback and the Control Panel, numbered by position from None
 * = 0 up to OpenControlPanel at 12.
 */
namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Common windows shortcuts
    /// </summary>
    public enum WindowsShortcutCommandType
    {
        None = 0,
        MuteMicrophone,
        MuteAll,
        MicVolumeDown,
        MicVolumeUp,
        VolumeUp,
        VolumeDown,
        Mute,
        PlayPause,
        NextTrack,
        PreviousTrack,
        StopPlayer,
        OpenControlPanel
    }
}
