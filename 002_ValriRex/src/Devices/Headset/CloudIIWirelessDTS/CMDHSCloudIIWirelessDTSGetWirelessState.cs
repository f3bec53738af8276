namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSGetWirelessState : CMDHSCloudIIWirelessDTSBase
    {
        public bool Connected { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            // Only the dongle is queried; the headset itself is connected when it answers at all.
            if (IsDongle(device) == false)
            {
                Connected = true;
                return;
            }

            byte[] returnedData = Query(device, 0x01);
            if (returnedData != null)
            {
                // Link values 0x01 and 0x04 both count as connected, as in the link report.
                Connected = returnedData[4] == 0x01 || returnedData[4] == 0x04;
            }
        }
    }
}
