/*
 * Selects a DPI level on the mouse. It does a verified handshake with command 119 in AP mode or 85
 * otherwise, sends a data report with the level in byte 13, then sends command 2. If the handshake
 * fails, nothing further is sent.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Mouse.PulsefireHaste
{
    public class CMDMSPulsefireHasteSwitchDPI : CMDMSPulsefireHasteBase
    {
        public byte DPI { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte) 4;
            buffer[2] = this.IsApMode ? (byte) 119 : (byte) 85;
            buffer[9] = (byte) 1;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!this.VerifyCommandAsyc(device, buffer[2]))
                return;
            Utils.ZeroBuffer(buffer);
            if (this.IsApMode)
                buffer[1] = (byte) 3;
            // DPI goes out as a raw byte with no range check.
            buffer[13] = this.DPI;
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
