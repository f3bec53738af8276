namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSGetSidetoneStatus : CMDHSCloudIIWirelessDTSBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] returnedData = Query(device, 0x21);
            if (returnedData != null)
            {
                // Sidetone is off at 0x00, as in the sidetone report.
                On = returnedData[4] != 0x00;

                Handler?.Invoke(this, On);
            }
        }

        public bool? On
        {
            get;
            set;
        }
    }
}
