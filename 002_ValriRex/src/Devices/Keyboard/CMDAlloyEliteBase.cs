namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Base of the Alloy Elite commands (the protocol Alloy FPS shares). Type goes out in byte 1
    /// and BoardProfileID in byte 2 of each feature report.
    /// </summary>
    public abstract class CMDAlloyEliteBase : HXCommandBase
    {
        public AlloyEliteCommandType Type { get; set; }

        /// <summary>
        /// The board numbers its profiles as the app does: 0 to 2 are the onboard slots, 3 is the
        /// profile the app drives (4 on Alloy FPS).
        /// </summary>
        public byte BoardProfileID
        {
            get { return ProfileID; }
        }
    }
}
