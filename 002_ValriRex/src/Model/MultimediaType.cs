namespace ValriRex.Model
{
    public enum MultimediaType
    {
        /// <summary>
        /// None is 0 and the rest count up from 1 in order, so inserting a member shifts every
        /// later value.
        /// </summary>
        None = 0,
        PlayPause,
        Stop,
        PreviousTrack,
        NextTrack,
        VolumeUp,
        VolumeDown,
        MuteVolume,
        MuteAll,
        MuteMic,
        MicVolumeUp,
        MicVolumeDown,
        Calculator,
        Mail,
        MyComputer,
        WebBrowser,
        WWWHome,
        WWWSearch,
        WWWFavorites,
        WWWRefresh,
        WWWStop,
        WWWForward,
        WWWBack,
        BuiltinChatMixer,
        BuiltinGameMixer,
        BuiltinMicMuteToggle,
        BuiltinSidetoneToggle
    }
}
