namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSSetVoicePromptStatus : CMDHSCloudIIWirelessDTSBase
    {
        /// <summary>
        /// Writes the prompt state as 1 or 0; no reply is read.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Send(device, 19, (byte)(On ? 1 : 0));
        }

        public bool On
        {
            get;
            set;
        }
    }
}
