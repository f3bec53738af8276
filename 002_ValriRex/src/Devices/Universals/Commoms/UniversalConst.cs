namespace ValriRex.Devices.Universals.Commoms
{
    /// <summary>
    /// Important Consts/Constration
    /// </summary>
    class UniversalConst
    {

        /// <summary>
        /// Edit leds limit size
        /// </summary>
        internal const int PER_CMD_MAX_LEDS = 20;

        /// <summary>
        /// Assign keys limit size
        /// </summary>
        internal const int PER_CMD_MAX_ASSIGN_KEYS = 15;

        /// <summary>
        /// Battery info polling interval 5*60*1000
        /// </summary>
        internal const int BATTERY_POLLING_INTERVAL = 300000;


        /// <summary>
        /// SelviTec:5%~25%
        /// </summary>
        internal const int LOW_BATTERY_WARNING_MIN = 5;

        /// <summary>
        /// Together with LOW_BATTERY_WARNING_MIN, this bounds the low-battery warning threshold.
        /// </summary>
        internal const int LOW_BATTERY_WARNING_MAX = 25;

    }
}
