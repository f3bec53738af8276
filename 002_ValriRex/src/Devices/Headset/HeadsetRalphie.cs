namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// The Ralphie wireless module hosts a Cloud II Core Wireless headset and answers the same
    /// commands; its auto power-off steps (Ralphie.EnumPowerAutoOffTiming) have the same values.
    /// </summary>
    public class HeadsetRalphie : HeadsetCloud2CoreWireless
    {
        public HeadsetRalphie()
        {
            Model = SelviTecDeviceModel.Headset_Ralphie;
            this.Engine.DeviceModel = Model;
        }
    }
}
