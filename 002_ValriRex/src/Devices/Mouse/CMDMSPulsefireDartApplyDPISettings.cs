using System;
using System.Threading;
using ValriRex.Common;
using ValriRex.Model.Mouse;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Writes the DPI stages (0xD3): enable mask, each stage's value in steps of 50 and its colour,
    /// the active stage, then 0xDE to apply. Setting must be assigned before each run.
    /// </summary>
    public class CMDMSPulsefireDartApplyDPISettings : CMDMSPulsefireDartBase
    {
        public MousePreset Setting { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = new byte[65];
            buffer[0x01] = 0xD3;
            buffer[0x02] = 0x01;    // command
            buffer[0x04] = 0x01;    // length: 1 byte
            // One bit per configured stage: three stages give 0x07.
            for (int i = 0; i < Setting.DPIs.Count; i++)
                buffer[0x05] |= (byte)(1 << i);
            Logger.WriteLine("Set enable/disble " + Convert.ToString(buffer[0x05], 2).PadLeft(8, '0'));
            device.SetOutputReport(buffer[0x01], buffer);

            for (int i = 0; i < Setting.DPIs.Count; i++)
            {
                DPI dpi = Setting.DPIs[i];

                Utils.ZeroBuffer(buffer);
                buffer[0x01] = 0xD3;
                buffer[0x02] = 0x02;    // command
                buffer[0x03] = (byte)i; // sub command
                buffer[0x04] = 0x02;    // length: 2 bytes
                // Steps of 50: 1600 is sent as 32.
                Utils.ConvertShort2Bytes((ushort)(dpi.Dpi / 50), buffer, 0x05);
                device.SetOutputReport(buffer[0x01], buffer);

                Utils.ZeroBuffer(buffer);
                buffer[0x01] = 0xD3;
                buffer[0x02] = 0x03;    // command
                buffer[0x03] = (byte)i; // sub command
                buffer[0x04] = 0x03;    // length: 3 bytes
                buffer[0x05] = dpi.Color.R;
                buffer[0x06] = dpi.Color.G;
                buffer[0x07] = dpi.Color.B;
                device.SetOutputReport(buffer[0x01], buffer);
            }

            Utils.ZeroBuffer(buffer);
            buffer[0x01] = 0xD3;
            buffer[0x02] = 0x00;    // command
            buffer[0x04] = 0x01;    // length: 1 byte
            buffer[0x05] = (byte)Setting.DPIStage;
            Logger.WriteLine(String.Format("DPI stage/index: {0}", buffer[0x05]));
            device.SetOutputReport(buffer[0x01], buffer);

            Utils.ZeroBuffer(buffer);
            buffer[0x01] = 0xDE;
            buffer[0x02] = 0x03;
            device.SetOutputReport(buffer[0x01], buffer);

            Thread.Sleep(1000);

            Setting = null;
        }
    }
}
