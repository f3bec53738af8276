namespace ValriRex.Common.Devices
{

    /// <summary>
    /// Audio device flow
    /// </summary>
    public enum AudioDeviceDataFlow
    {
        /// <summary>
        /// Sound output device (eRender)
        /// </summary>
        Render,

        /// <summary>
        /// Audio input device (eCapture)
        /// </summary>
        Capture,
    }
}
