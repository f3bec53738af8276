namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    public class CMDHSCloudStinger2WirelessGetAutoShutdownTime : CMDHSCloudStinger2WirelessBase
    {
        /// <summary>
        /// Asks for the auto power-off time; the answer arrives as a report with code 0x07.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 0x07);
        }
    }
}
