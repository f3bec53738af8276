namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSGetVoicePromptStatus : CMDHSCloudIIWirelessDTSBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] returnedData = Query(device, 9);
            if (returnedData != null)
            {
                // On is true only for value 1.
                On = returnedData[4] == 0x01;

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
