namespace ValriRex.Common.Universls
{
    /// <summary>
    /// Polling rates, one bit per rate.
    /// </summary>
    public enum PollingRates
    {
        /// <summary>
        /// Only mouse is supported.
        /// </summary>
        Rate8KHz = 0b0000_0001,
        /// <summary>
        /// Not supported
        /// </summary>
        Rate4KHz = 0b0000_0010,
        /// <summary>
        /// Not supported
        /// </summary>
        Rate2KHz = 0b0000_0100,

        /// <summary>
        /// Faster rates take lower bits, from Rate8KHz on bit 0 to Rate125Hz on bit 6. Without
        /// [Flags], a combined set such as Rate1KHz | Rate500Hz (0x18) prints as a number.
        /// </summary>
        Rate1KHz = 0b0000_1000,

        Rate500Hz = 0b0001_0000,

        Rate250Hz = 0b0010_0000,

        Rate125Hz = 0b0100_0000,
    }
}
