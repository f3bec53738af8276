namespace ValriRex.Devices
{
    /// <summary>
    /// Values are explicit from 0 to 3, so Bidirectional is 0 and therefore the default pattern.
    /// </summary>
    public enum PolarPattern
    {
        /// <summary>
        /// Can only record in front and back
        /// </summary>
        Bidirectional = 0x00,

        /// <summary>
        ///  Each diaphragm is sensitive to sounds in its dedicated direction (front/back)
        /// </summary>
        Cardioid = 0x01,

        /// <summary>
        /// Sensitivity to sounds coming from any direction is homogenous.
        /// </summary>
        Omnidirectional = 0x02,

        /// <summary>
        /// Stereo
        /// </summary>
        Stereo = 0x03
    }
}
