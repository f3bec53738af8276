namespace ValriRex.Devices.Headset.Ralphie
{
    /// <summary>
    /// These are read-back states. Air pairing reads back as 2, whereas EnumSetModuleStatus uses 3
    /// and 4.
    /// </summary>
    public enum EnumModuleStatus
    {
        /// <summary>
        /// Set ULL Disconnected ， only on wire
        /// </summary>
        ULLDisconnected = 0x00,
        /// <summary>
        /// Use wire
        /// </summary>
        ULLConnected = 0x01,

        /// <summary>
        /// Set ULL Air Pairing
        /// </summary>
        ULLAirPairing = 0x02,
    }
}
