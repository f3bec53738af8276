namespace ValriRex.Devices.Headset.DTS
{
    /// <summary>
    /// Stereo type
    /// </summary>
    public enum DTSStereoType
    {
        /// <summary>
        /// Default
        /// </summary>
        Traditional,

        /// <summary>
        /// Stereo front; from design team.
        /// </summary>
        Front,

        /// <summary>
        /// Stereo wide; from design team.
        /// </summary>
        Wide,
    }
}
