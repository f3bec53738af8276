using ValriRex.Common;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudAlphaSGetDeviceState : CMDHSCloudAlphaSBase
    {
        public CMDHSCloudAlphaSGetDeviceState()
        {
        }

        public bool DSPStatus { get; set; }
        public float GameMixer { get; set; }
        public float ChatMixer { get; set; }
        public bool SurroundSound { get; set; }
        public bool Sidetone { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] report = device.CreateBuffer();
            report[0] = 0x06;
            // ReportId[2:3] = { 0x00, 0x00 }
            report[2] = 0x00;
            report[4] = 0xFF;
            // ReportId[7:9] = { 0x68, 0x4A, 0x8E }
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;

            device.SetOutputReport(report);
            System.Threading.Thread.Sleep(50);
            // A null response leaves every state property at its previous value.
            byte[] response = device.GetInputReport(0);
            if (response is null)
                return;

            // Both mix levels are Q8.8 fixed-point values, read from offsets 16 and 20.
            GameMixer = Utils.Bytes2Q8_8Float(response, 16);
            ChatMixer = Utils.Bytes2Q8_8Float(response, 20);
            // Surround is bit 1 (0x02) of byte 12, and sidetone is bit 4 (0x10) of byte 14. The
            // headset reads its DSP mode from that same surround bit.
            SurroundSound = (response[12] & 0x02) == 0x02;
            DSPStatus = SurroundSound;
            Sidetone = (response[14] & 0x10) == 0x10;
        }
    }
}
