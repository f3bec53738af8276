namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSSetAutoShutdown : CMDHSCloudIIWirelessDTSBase
    {
        /// <summary>
        /// Duration goes into byte 4 unchanged; no reply is read.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 18, Duration);
        }

        public byte Duration
        {
            get;
            set;
        }
    }
}
