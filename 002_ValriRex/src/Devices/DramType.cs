namespace ValriRex.Devices
{
    /// <summary>
    /// DRAM type.
    /// </summary>
    public enum DramType
    {
        /// <summary>
        /// Onboard is 0, so an unset DramType reads as Onboard.
        /// </summary>
        Onboard = 0,

        Predator = 1,

        Fury = 2,

    }
}
