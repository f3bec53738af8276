using ValriRexGeneralHelper.Models.HID;

namespace ValriRexGeneralHelper.Models
{
    /// <summary>
    /// A device object held by SelviTecCenter: found by DeviceId on removal and by Model for the
    /// Wi-Fi channel.
    /// </summary>
    public interface ISelviTecDevice
    {
        string DeviceId { get; }
        SelviTecDeviceModel Model { get; }

        bool Start(IDeviceInfo deviceInfo);
        void Stop();
    }
}
