namespace ValriRex.Devices
{
    /// <summary>
    /// SelviTec device type.
    /// </summary>
    public enum SelviTecDeviceType
    {
        /// <summary>
        /// Unknown device
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Keyboards
        /// </summary>
        Keyboard = 1,

        /// <summary>
        /// Mice
        /// </summary>
        Mouse = 2,

        /// <summary>
        /// Mousepad
        /// </summary>
        Mousepad = 4,

        /// <summary>
        /// Headset
        /// </summary>
        Headset = 8,

        /// <summary>
        /// DRAM
        /// </summary>
        DRAM = 16,

        /// <summary>
        /// Microphone
        /// </summary>
        Microphone = 32,

        /// <summary>
        /// Webcam
        /// </summary>
        Webcam = 33,


        // ---- For universal profile -----

        /// <summary>
        /// Composite device
        /// </summary>
        Composite = 128,
    }
}
