namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    public class CMDHSCloudStinger2WirelessGetStatus : CMDHSCloudStinger2WirelessBase
    {
        /// <summary>
        /// Asks for the link status; the answer arrives as a report with code 0x01.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 0x01);
        }
    }
}
