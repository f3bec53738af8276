/*
 * Sends command 5 with byte 9 set to 1 through the acknowledged handshake. If it is verified,
 * reads one more feature report and discards its contents.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYUltraGetDeviceInfo : CMDMSPadFURYUltraCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte) 4;
            buffer[2] = (byte) 5;
            buffer[9] = (byte) 1;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!this.VerifyCommandAsyc(device, buffer[2]))
                return;
            device.GetFeatureReport();
        }
    }
}
