namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    public class CMDHSCloudStinger2WirelessGetSidetoneVolume : CMDHSCloudStinger2WirelessBase
    {
        /// <summary>
        /// Asks for the sidetone volume; the answer arrives as a report with code 0x05.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 0x05);
        }
    }
}
