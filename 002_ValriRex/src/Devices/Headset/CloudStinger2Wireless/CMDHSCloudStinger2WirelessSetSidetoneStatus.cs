namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    public class CMDHSCloudStinger2WirelessSetSidetoneStatus : CMDHSCloudStinger2WirelessBase
    {
        /// <summary>
        /// Writes sidetone on as 1 or off as 0.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 16, (byte)(On ? 1 : 0));
        }

        public bool On { get; set; }
    }
}
