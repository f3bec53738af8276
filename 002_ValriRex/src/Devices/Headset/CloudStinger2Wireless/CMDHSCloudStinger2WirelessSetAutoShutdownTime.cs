namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    public class CMDHSCloudStinger2WirelessSetAutoShutdownTime : CMDHSCloudStinger2WirelessBase
    {
        /// <summary>
        /// The time goes into byte 4 unchanged.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 18, AutoOffTiming);
        }

        public byte AutoOffTiming { get; set; }
    }
}
