/*
 * Sets the mousepad brightness with command 87, then a data report, then command 2. It uses fixed
 * sleeps between reports and ignores every reply.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYUltraSetCurrentProfile : CMDMSPadFURYUltraCommandBase
    {
        public byte Brightness { get; set; }

        public CMDMSPadFURYUltraSetCurrentProfile() => this.Skip = true;

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte) 4;
            buffer[2] = (byte) 87;
            buffer[9] = (byte) 1;
            device.SetFeatureReport(buffer);
            Thread.Sleep(5);
            device.GetFeatureReport();
            Thread.Sleep(10);
            // This uses Utils.ZeroBuffer rather than the class's own ZeroBuffer, so byte 0 is not
            // set back to 4.
            Utils.ZeroBuffer(buffer);
            // Decimal math is truncated by the byte cast: 50 gives 127.5, stored as 127, and 100
            // gives 255. Above 100 the cast throws OverflowException.
            buffer[13] = (byte) ((decimal) this.Brightness * 255.0m / 100.0m);
            buffer[63] = (byte) 170;
            buffer[64] = (byte) 85;
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            Utils.ZeroBuffer(buffer);
            buffer[1] = (byte) 4;
            buffer[2] = (byte) 2;
            device.SetFeatureReport(buffer);
            Thread.Sleep(5);
            device.GetFeatureReport();
            Thread.Sleep(10);
        }
    }
}
