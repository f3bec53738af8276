/*
 * Shows one color on the mouse with three unacknowledged reports, each followed by a 2 ms sleep: a
 * command 242 header, a report with 129 in byte 1 and the RGB in bytes 2-4, then a report cleared
 * with Utils.ZeroBuffer.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Mouse.PulsefireHaste
{
    public class CMDMSPulsefireHasteShowLighting : CMDMSPulsefireHasteBase
    {
        public Color Color { get; set; }

        public CMDMSPulsefireHasteShowLighting() => this.ResetLighting = false;

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte) 4;
            buffer[2] = (byte) 242;
            buffer[9] = (byte) 2;
            device.SetFeatureReport(buffer);
            Thread.Sleep(2);
            // The header buffer is reused without clearing, so byte 9 still holds 2 in this
            // report.
            buffer[1] = (byte) 129;
            buffer[2] = this.Color.R;
            buffer[3] = this.Color.G;
            buffer[4] = this.Color.B;
            device.SetFeatureReport(buffer);
            Utils.ZeroBuffer(buffer);
            Thread.Sleep(2);
            device.SetFeatureReport(buffer);
            Thread.Sleep(2);
        }
    }
}
