/*
 * Builds feature-report commands for the MKW100 keyboard and checks the device's reply.
 * InitCommand zeroes a buffer and puts 0x04 and the command byte in bytes 1 and 2. EndCommand uses
 * it to send command 0x02 and then verifies the reply. The wait helpers block the calling thread
 * for a fixed time and read one feature report. They accept it only if byte 2 echoes the command
 * and byte 4 is 0x01.
 */
using System.Threading;

namespace ValriRex.Devices.Keyboard.MKW100
{
    public class CMDKBAlloyMKW100Base : HXCommandBase
    {
        public delegate void CMDKBAlloyMKW100InitProfileHandler(ProfileAlloyMKW100 profile);

        public CMDKBAlloyMKW100Base() : base()
        {
            ProfileID = 0;
        }

        /// <summary>
        /// The timeout is in milliseconds and is slept in full. The reply is read once with no
        /// retry, so a reply that arrives later counts as a failure.
        /// </summary>
        protected bool WaitAckAsync(SelviTecDevice device, byte cmd, int timeout)
        {
            Thread.Sleep(timeout);

            byte[] res = device.GetFeatureReport();

            if (res == null)
                return false;

            if (res[2] == cmd && res[4] == 0x01)
                return true;

            return false;
        }

        /// <summary>
        /// Same check as WaitAckAsync, with a fixed 7 ms wait.
        /// </summary>
        protected bool VerifyCommandAsyc(SelviTecDevice device, byte cmd)
        {
            Thread.Sleep(7);

            var resp = device.GetFeatureReport();

            if (resp == null)
                return false;

            if (resp[2] == cmd && resp[4] == 0x01)
                return true;

            return false;
        }

        protected bool WaitAckAsync(SelviTecDevice device, byte cmd)
        {
            return WaitAckAsync(device, cmd, 10);
        }

        protected void ZeroBuffer(byte[] buffer)
        {
            ValriRex.Common.Utils.ZeroBuffer(buffer);
            buffer[0] = 0x00;
        }

        /// <summary>
        /// The whole buffer is zeroed first, so bytes left from an earlier packet never reach a new
        /// command.
        /// </summary>
        protected void InitCommand(byte[] buffer, byte cmd)
        {
            ZeroBuffer(buffer);

            buffer[1] = 0x04;
            buffer[2] = cmd;
        }

        protected bool EndCommand(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();

            InitCommand(buffer, 0x02);

            device.SetFeatureReport(buffer);

            return VerifyCommandAsyc(device, 2);
        }
    }
}
