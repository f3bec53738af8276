/*
 * Shared request and reply handling for the Origins60 keyboard commands. InitCommand lays out a
 * request with byte 0 as 0x07, byte 1 as 0x04 and byte 2 as the command code. Derived commands
 * then call device.RequestAck, SetFeatureReport and device.WaitAck in that order, and call
 * VerifyCommand before reading any data reports.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public abstract class CMDKBAlloyOrigins60Base : HXCommandBase
    {
        /// <summary>
        /// Sleeps for timeout milliseconds, then accepts only a reply whose byte 2 echoes cmd and
        /// whose byte 4 is 1; a null reply gives false.
        /// </summary>
        protected bool WaitAck(SelviTecDevice device, byte cmd, int timeout)
        {
            System.Threading.Thread.Sleep(timeout);
            byte[] feature = device.GetFeatureReport();
            if (feature != null && feature[2] == cmd && feature[4] == 1)
            {
                return true;
            }
            return false;
        }

        protected bool VerifyCommand(SelviTecDevice device, byte cmd)
        {
            System.Threading.Thread.Sleep(1);
            byte[] feature = device.GetFeatureReport();
            if (feature != null && feature[2] == cmd && feature[4] == 1)
            {
                return true;
            }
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

        /// <summary>
        /// Sends command 0x02 with no payload and reports whether the device acknowledged it.
        /// </summary>
        protected bool EndCommand(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, 0x02);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            return VerifyCommand(device, 0x02);
        }
    }
}
