namespace ValriRex.Common.Devices
{
    /// <summary>
    /// Installation state of the device drivers.
    /// </summary>
    public enum DriverInstallationState
    {
        /// <summary>
        /// Installed is 0, so an unassigned state reads as Installed.
        /// </summary>
        Installed = 0,
        NotInstalled,
        NeedRegisterAPO
    }
}
