namespace ValriRex.Devices.Headset.DTS
{
    /// <summary>
    /// DTS Room type
    /// </summary>
    public enum DTSRoomType
    {
        /// <summary>
        /// Default none
        /// </summary>
        Entertainment = 0,

        /// <summary>
        /// For FPS games
        /// </summary>
        Game = 1,

        /// <summary>
        /// For sport's video.
        /// </summary>
        Sports = 2
    }
}
