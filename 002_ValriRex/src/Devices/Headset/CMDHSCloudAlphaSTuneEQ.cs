/*
 * Writes a list of EQ band settings to the headset, sending each entry as two output reports that
 * differ only in byte 6. One buffer is reused for every send. Each send is followed by a 10 ms
 * pause and a reply read that is discarded.
 */
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Model.Headset;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudAlphaSTuneEQ : CMDHSCloudAlphaSBase
    {
        public List<EQSetting> EQs { get; private set; }

        public CMDHSCloudAlphaSTuneEQ()
        {
            EQs = new List<EQSetting>();
        }

        public override void Execute(SelviTecDevice device)
        {
            // An empty list returns without sending anything.
            if (EQs.Count == 0) return;

            byte[] report = device.CreateBuffer();
            // Only the first ten entries are sent: 3 entries give 6 reports, and 12 entries give
            // 20 reports, with the last two entries skipped.
            for (int i = 0; i < System.Math.Min(EQs.Count, 10); ++i)
            {
                EQSetting eq = EQs[i];
                for (int j=0; j<2; j++)
                {
                    // Called before every fill, since the same buffer is reused across all sends.
                    Utils.ZeroBuffer(report);
                    report[0] = 0x06;
                    report[2] = 0x0D;
                    report[4] = 0x41;
                    // Byte 6 is 4 on the first pass and 5 on the second.
                    report[6] = (byte)(4 + j);
                    report[7] = 0x30;
                    report[8] = 0x2B;
                    report[9] = 0xAE;
                    // Band, filter type and frequency are converted as integers at offsets 10, 14
                    // and 18. QFactor and gain use the Q8_23 float helper at offsets 22 and 26.
                    Utils.ConvertInt2Bytes(eq.BandID, report, 10);
                    Utils.ConvertInt2Bytes(eq.FilterType, report, 14);
                    Utils.ConvertInt2Bytes(eq.Frequency, report, 18);
                    Utils.ConvertQ8_23Float2Bytes(eq.QFactor, report, 22);
                    Utils.ConvertQ8_23Float2Bytes(eq.Gain, report, 26);

                    device.SetOutputReport(report);
                    System.Threading.Thread.Sleep(10);
                    device.GetInputReport();
                }
            }
        }
    }
}
