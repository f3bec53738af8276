namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Sends the polling-rate code (0xD0): 0 to 3 for 8, 4, 2 and 1 ms. The default is 3.
    /// </summary>
    public class CMDMSPulsefireDartSetPollingRate : CMDMSPulsefireDartBase
    {
        public byte PollingRate { get; set; }

        public CMDMSPulsefireDartSetPollingRate()
        {
            PollingRate = 3;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = new byte[65];
            buffer[0x01] = 0xD0;
            buffer[0x04] = 1;       // 1 byte for Polling Rate
            buffer[0x05] = PollingRate;

            device.SetOutputReport(buffer[0x01], buffer);
            device.GetInputReport(buffer[0x01]);
        }
    }
}
