namespace ValriRex.Devices.Headset.DTS
{
    /// <summary>
    /// Tp set command
    /// </summary>
    public enum DTSAPOCommand
    {
        /// <summary>
        /// No command
        /// </summary>
        None = 0,

        /// <summary>
        /// Initialize DTS SDK
        /// </summary>
        Initialize = 1,

        /// <summary>
        /// De-Initialize DTS SDK
        /// </summary>
        Deinitialize = 2,

        /// <summary>
        /// Enable DTS surround
        /// </summary>
        EnableSurroundSound = 3,

        /// <summary>
        /// Enable DTS EQ
        /// </summary>
        EnableEQ = 4,

        /// <summary>
        /// Updatee DTS EQ
        /// </summary>
        UpdateEQ = 5
    }
}
