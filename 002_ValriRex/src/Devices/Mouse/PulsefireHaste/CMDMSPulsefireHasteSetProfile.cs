/*
 * Writes the mouse's brightness, polling rate and up to five DPI levels with their colors. It
 * first runs CMDMSPulsefireHasteGetProfile in the same mode. It then does a verified handshake
 * with command 103 in AP mode or 87 otherwise, sends one data report and finishes with command 2.
 * If the handshake fails, nothing further is sent.
 */
using ValriRex.Common;
using ValriRex.Model.Mouse;
using System;

namespace ValriRex.Devices.Mouse.PulsefireHaste
{
    public class CMDMSPulsefireHasteSetProfile : CMDMSPulsefireHasteBase
    {
        public byte PollingRate { get; set; }

        public byte Brightness { get; set; }

        public byte DPICount { get; set; }

        public ushort[] DPIs { get; private set; }

        public Color[] DPIColors { get; private set; }

        public MousePreset Settings { get; internal set; }

        public CMDMSPulsefireHasteSetProfile()
        {
            this.Skip = true;
            this.ResetLighting = true;
            this.DPIs = new ushort[5];
            this.DPIColors = new Color[5];
        }

        public override void Execute(SelviTecDevice device)
        {
            new CMDMSPulsefireHasteGetProfile() { IsApMode = this.IsApMode }.Execute(device);
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte) 4;
            buffer[2] = this.IsApMode ? (byte) 103 : (byte) 87;
            buffer[9] = (byte) 1;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!this.VerifyCommandAsyc(device, buffer[2]))
                return;
            Utils.ZeroBuffer(buffer);
            if (this.IsApMode)
                buffer[1] = (byte) 3;
            // Scales a 0-100 percentage to 0-255 with integer division: 50 gives 12750 / 100 =
            // 127.
            buffer[13] = (byte) ((uint) byte.MaxValue * (uint) this.Brightness / 100U);
            // Stores the base-2 logarithm of the rate, truncated to a byte: a rate of 1 gives 0
            // and 8 gives 3.
            buffer[17] = (byte) Math.Log((double) this.PollingRate, 2.0);
            // Each active level sets its bit in byte 18 and writes its DPI at 21 + 2i and its RGB
            // at 33 + 4i. A DPICount above 5 indexes past the five-element arrays and throws.
            for (int index = 0; index < (int) this.DPICount; ++index)
            {
                buffer[18] |= (byte) (1 << index);
                Utils.ConvertShort2Bytes(this.DPIs[index], buffer, 21 + index * 2);
                buffer[33 + index * 4] = this.DPIColors[index].R;
                buffer[33 + index * 4 + 1] = this.DPIColors[index].G;
                buffer[33 + index * 4 + 2] = this.DPIColors[index].B;
            }
            // Writing indices 63 and 64 requires a report of at least 65 bytes.
            buffer[63] = (byte) 170;
            buffer[64] = (byte) 85;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            this.InitCommand(buffer, (byte) 2);
            buffer[buffer.Length - 2] = (byte) 170;
            buffer[buffer.Length - 1] = (byte) 85;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            this.VerifyCommandAsyc(device, (byte) 2);
        }
    }
}
