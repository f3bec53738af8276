namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSGetMicMute : CMDHSCloudIIWirelessDTSBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] returnedData = Query(device, 0x20);
            if (returnedData != null)
            {
                // The microphone is muted at 0x01, as in the mute report.
                Muted = returnedData[4] == 0x01;

                Handler?.Invoke(this, Muted);
            }
        }

        public bool? Muted
        {
            get;
            set;
        }
    }
}
