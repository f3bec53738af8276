namespace ValriRex.Common.Commands
{
    /// <summary>
    /// To set value to application
    /// </summary>
    public enum AudioCommandType
    {
        /// <summary>
        /// Numbered by position, so CheckDiscord is 2 and KnownGameChanged is 6.
        /// </summary>
        None = 0,
        EnableHeadsetGameMonitoring,

        CheckDiscord,
        CheckCurrentAudioDevice,
        GetHeadsetIDs,
        ChangeAudioDevice,
        KnownGameChanged,

    }


}
