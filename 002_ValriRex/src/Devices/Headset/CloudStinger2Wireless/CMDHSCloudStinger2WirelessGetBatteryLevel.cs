namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    public class CMDHSCloudStinger2WirelessGetBatteryLevel : CMDHSCloudStinger2WirelessBase
    {
        /// <summary>
        /// Asks for the battery level; the answer arrives as a report with code 0x02.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 0x02);
        }
    }
}
