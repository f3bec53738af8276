namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    public class CMDHSCloudStinger2WirelessGetSidetoneStatus : CMDHSCloudStinger2WirelessBase
    {
        /// <summary>
        /// Asks for the sidetone status; the answer arrives as a report with code 0x06.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 0x06);
        }
    }
}
