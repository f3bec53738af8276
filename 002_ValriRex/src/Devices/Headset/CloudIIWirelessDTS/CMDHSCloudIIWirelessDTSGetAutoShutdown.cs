namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSGetAutoShutdown : CMDHSCloudIIWirelessDTSBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] returnedData = Query(device, 0x07);
            // Without a matching reply Duration stays null.
            if (returnedData != null)
            {
                this.Duration = returnedData[4];
            }
        }

        public byte? Duration { get; set; }
    }
}
