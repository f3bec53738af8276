namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Application service command to manage startup task state
    /// </summary>
    public enum StartupTaskAction
    {
        /// <summary>
        /// Every value is explicit, so reordering these lines does not change them.
        /// </summary>
        GetState = 0, // Getting the current startup task state
        RequestEnableAsync = 1, // Requesting to enable the startup task, the desktop application required to be signed by the MS Windows Store
        Disable = 2 // Disable the startup task
    }
}
