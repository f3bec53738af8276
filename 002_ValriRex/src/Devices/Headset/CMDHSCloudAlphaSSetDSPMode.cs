using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudAlphaSSetDSPMode : CMDHSCloudAlphaSBase
    {
        public byte Mode { get; set; }
        public bool Enabled { get; set; }

        public CMDHSCloudAlphaSSetDSPMode()
        {
            // Defaults
            Mode = 0x01;
            Enabled = true;
        }

        /// <summary>
        /// Writes one report whose byte 14 is the enable flag, pauses 10 ms before reading the
        /// reply, and does not inspect that reply.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            byte[] report = device.CreateBuffer();
            report[0] = 0x06;
            report[2] = 0x0D;
            report[4] = 0x9B;
            report[5] = 0x01;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x02;
            report[14] = (byte)(Enabled ? 0x01 : 0x00);

            device.SetOutputReport(report);
            Thread.Sleep(10);
            device.GetInputReport();
        }
    }
}
