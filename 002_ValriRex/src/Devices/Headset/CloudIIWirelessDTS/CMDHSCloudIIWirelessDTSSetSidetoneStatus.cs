namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSSetSidetoneStatus : CMDHSCloudIIWirelessDTSBase
    {
        /// <summary>
        /// Writes sidetone on as 1 or off as 0; no reply is read.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 16, (byte)(On ? 1 : 0));
        }

        public bool On
        {
            get;
            set;
        }
    }
}
