namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// The Tread edition speaks the same protocol as the Cloud II Core Wireless.
    /// </summary>
    public class HeadsetCloud2CoreWirelessTread : HeadsetCloud2CoreWireless
    {
        public HeadsetCloud2CoreWirelessTread()
        {
            Model = SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread;
            this.Engine.DeviceModel = Model;
        }
    }
}
