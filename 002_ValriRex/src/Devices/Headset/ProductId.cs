namespace ValriRex.Common
{
    /// <summary>
    /// USB product IDs the headset commands test against.
    /// </summary>
    public enum ProductId
    {
        /// <summary>
        /// The Cloud II Wireless receiver (0951:1718).
        /// </summary>
        Headset_CloudIIWireless = 0x1718,
    }
}
