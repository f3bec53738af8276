namespace ValriRex.Devices.Universals
{
    /// <summary>
    /// A universal device that can run on the dongle. The controller's watchers poll these.
    /// </summary>
    public interface IUniversalWireless
    {
        ConnectionInterface CurrentInterface { get; }

        void GetBatteryInfo();

        void GetConnectionStatus();

        void GetDeviceInfo();
    }
}
