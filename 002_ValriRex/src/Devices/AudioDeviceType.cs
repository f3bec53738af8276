namespace ValriRex.Devices
{

    /// <summary>
    /// None is 0, and Sound, Microphone and Sidetone are 1, 2 and 3 by position.
    /// </summary>
    public enum AudioDeviceType
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// Sound device
        /// </summary>
        Sound,

        /// <summary>
        /// Microphone device
        /// </summary>
        Microphone,

        /// <summary>
        /// Monitoring
        /// </summary>
        Sidetone,
    }
}
