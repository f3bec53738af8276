namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    public class CMDHSCloudStinger2WirelessGetChargeStatus : CMDHSCloudStinger2WirelessBase
    {
        /// <summary>
        /// Asks for the charge status; the answer arrives as a report with code 0x03.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 0x03);
        }
    }
}
