namespace ValriRex.Devices.Headset.Ralphie
{
    /// <summary>
    /// Values sent to set the status. 0 and 1 match EnumModuleStatus, but no member is 2, and air
    /// pairing starts with 3 and stops with 4.
    /// </summary>
    public enum EnumSetModuleStatus
    {
        /// <summary>
        /// Set ULL Disconnected ， only on wire
        /// </summary>
        ULLDisconnect = 0x00,
        /// <summary>
        /// Use wire
        /// </summary>
        ULLConnect = 0x01,
        /// <summary>
        /// Air pairing for ULL
        /// </summary>
        StartULLAirPairing = 0x03,


        /// <summary>
        /// Stop air pairing for ULL
        /// </summary>
        StopULLAirPairing = 0x04,
    }
}
