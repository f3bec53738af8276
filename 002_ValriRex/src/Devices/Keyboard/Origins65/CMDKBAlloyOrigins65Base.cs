/*
 * Provides the request framing and acknowledgement checks that the Origins65 commands share.
 * InitCommand lays out a request with 0x07, 0x04 and the command byte in bytes 0–2. A reply counts
 * as success when its byte 2 echoes the command and its byte 4 is 1. Subclasses send a request,
 * confirm it with VerifyCommand, and finish multi-report writes through EndCommand.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public abstract class CMDKBAlloyOrigins65Base : HXCommandBase
    {
        /// <summary>
        /// Sleeps for the whole timeout and then reads once, with no polling, so an acknowledgement
        /// that arrives later reads as failure.
        /// </summary>
        protected bool WaitAck(SelviTecDevice device, byte cmd, int timeout)
        {
            Thread.Sleep(timeout);
            var buffer = device.GetFeatureReport();
            if (buffer != null && buffer[2] == cmd && buffer[4] == 1) return true;
            return false;
        }

        protected bool VerifyCommand(SelviTecDevice device, byte cmd)
        {
            Thread.Sleep(1);
            var buffer = device.GetFeatureReport();
            if (buffer != null && buffer[2] == cmd && buffer[4] == 1) return true;
            return false;
        }

        protected bool WaitAck(SelviTecDevice device, byte cmd)
        {
            return WaitAck(device, cmd, 10);
        }

        protected void ZeroBuffer(byte[] buffer)
        {
            Utils.ZeroBuffer(buffer);
            buffer[0] = 0x07;
        }

        protected void InitCommand(byte[] buffer, byte cmd)
        {
            ZeroBuffer(buffer);
            buffer[1] = 0x04;
            buffer[2] = cmd;
        }

        protected bool EndCommand(SelviTecDevice device)
        {
            var buffer = device.CreateBuffer();
            InitCommand(buffer, 0x02);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            return VerifyCommand(device, 0x02);
        }
    }
}
