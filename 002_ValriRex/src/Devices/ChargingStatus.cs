namespace ValriRex.Devices
{
    /// <summary>
    /// State of charge
    /// </summary>
    public enum ChargingStatus
    {
        /// <summary>
        /// Battery is discharging and not charging
        /// </summary>
        NoCharging = 0,

        /// <summary>
        /// Battery is charging via cable
        /// </summary>
        WireCharging = 1,
        /// <summary>
        /// Battery is charging via dock
        /// </summary>
        WirelessCharging = 02,

        /// <summary>
        /// Battery is fully charged
        /// </summary>
        FullCharged = 3,


        /// <summary>
        /// Battery is error charged
        /// </summary>
        ChargeError = 4,


    }
}
