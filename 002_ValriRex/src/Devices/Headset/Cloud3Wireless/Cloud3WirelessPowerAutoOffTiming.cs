namespace ValriRex.Devices.Headset.Cloud3Wireless
{
    /// <summary>
    /// Power auto timing
    /// </summary>
    public enum Cloud3WirelessPowerAutoOffTiming
    {
        /// <summary>
        /// 关闭自动关机功能
        /// </summary>
        Never = 0,

        /// <summary>
        /// 10分钟无聲自动关机
        /// </summary>
        TenMinutes = 10,

        /// <summary>
        /// 二十分鐘无聲自动关机
        /// </summary>
        TwentyMinutes = 20,

        /// <summary>
        /// 三十分鐘無聲自动关机
        /// </summary>
        ThirtyMinutes = 30
    }
}
