namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSGetBatteryInfo : CMDHSCloudIIWirelessDTSBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] returnedData = Query(device, 0x02);
            // The battery level is in byte 7, as in the battery report.
            if (returnedData != null && returnedData.Length > 7)
            {
                this.Battery = returnedData[7];

                Handler?.Invoke(this, Battery);
            }
        }

        public int? Battery
        {
            get;
            set;
        }
    }
}
