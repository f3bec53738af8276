/*
 * Shared helpers for mousepad commands. Both checks read one feature report and succeed only if it
 * exists, byte 2 echoes the command and byte 4 is 1; WaitAckAsync sleeps first, 10 ms by default.
 * The ZeroBuffer here hides the inherited one and sets byte 0 back to 4, and InitCommand builds
 * its header on top of it.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    public abstract class CMDMSPadFURYUltraCommandBase : HXMousePadCommand
    {
        protected bool WaitAckAsync(SelviTecDevice device, byte cmd, int timeout)
        {
            Thread.Sleep(timeout);
            byte[] featureReport = device.GetFeatureReport();
            return featureReport != null && (int) featureReport[2] == (int) cmd && (int) featureReport[4] == 1;
        }

        protected bool VerifyCommandAsyc(SelviTecDevice device, byte cmd)
        {
            byte[] featureReport = device.GetFeatureReport();
            return featureReport != null && (int) featureReport[2] == (int) cmd && (int) featureReport[4] == 1;
        }

        protected bool WaitAckAsync(SelviTecDevice device, byte cmd) => this.WaitAckAsync(device, cmd, 10);

        protected new void ZeroBuffer(byte[] buffer)
        {
            Utils.ZeroBuffer(buffer);
            buffer[0] = (byte) 4;
        }

        protected void InitCommand(byte[] buffer, byte cmd)
        {
            this.ZeroBuffer(buffer);
            buffer[1] = (byte) 4;
            buffer[2] = cmd;
        }
    }
}
