/*
 * Writes each queued equalizer band to the headset as two output reports, which differ only in
 * 0x0A or 0x0B at offset 0x06. An empty EQs list sends nothing. The caller fills EQs after
 * construction, as ApplyEQSettings does with AddRange.
 */
using ValriRex.Common;
using ValriRex.Model.Headset;
using System.Collections.Generic;
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessTuneEQ : CMDHSCloudIIWirelessBase
    {
        public List<EQSetting> EQs { get; private set; }

        public CMDHSCloudIIWirelessTuneEQ() :
            base()
        {
            EQs = new List<EQSetting>();
        }

        public override void Execute(SelviTecDevice device)
        {
            if (EQs.Count == 0)
            {
                return;
            }

            var buffer = device.CreateBuffer();
            for (int i = 0; i < EQs.Count; i++)
            {
                var eq = EQs[i];
                // Two sends per band, each followed by 50 ms, so ten bands make twenty reports and
                // at least one second of waiting.
                for (int j = 0; j < 2; j++)
                {
                    Utils.ZeroBuffer(buffer);
                    buffer[0x00] = 0x06;
                    buffer[0x02] = 0x0D;
                    buffer[0x04] = 0x41;
                    buffer[0x06] = (byte)(0x0a + j);
                    buffer[0x07] = 0x30;
                    buffer[0x08] = 0x2B;
                    buffer[0x09] = 0xAE;

                    // Three integers, then two Q8.23 values, in four-byte slots from 0x0A to 0x1D.
                    // The buffer is zeroed first so no bytes survive from the previous send.
                    Utils.ConvertInt2Bytes(eq.BandID, buffer, 0x0A);
                    Utils.ConvertInt2Bytes(eq.FilterType, buffer, 0x0E);
                    Utils.ConvertInt2Bytes(eq.Frequency, buffer, 0x12);
                    Utils.ConvertQ8_23Float2Bytes(eq.QFactor, buffer, 0x16);
                    Utils.ConvertQ8_23Float2Bytes(eq.Gain, buffer, 0x1A);

                    device.SetOutputReport(buffer);
                    Thread.Sleep(50);
                    device.GetInputReport();
                }
            }
        }
    }
}
