/*
 * Base for the mousepad's feature-report commands. InitCommand lays out the header: report ID 4 in
 * byte 0, class 4 in byte 1 and the command code in byte 2. Execute sends a report and then
 * confirms it by reading one back.
 */
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    public abstract class CMDMSPadFURYSRGBCommandBase : HXMousePadCommand
    {
        public CMDMSPadFURYSRGBCommandBase()
        {
            // ProfileID defaults to 3, which GetProfile's onboard formula turns into 0x56, the
            // same code as CurrentProfile.
            ProfileID = 3;
        }

        protected void ZeroBuffer(byte[] buffer)
        {
            Common.Utils.ZeroBuffer(buffer);
            buffer[0] = 0x4;
        }

        protected void InitCommand(byte[] buffer, byte cmd)
        {
            ZeroBuffer(buffer);
            buffer[1] = 0x4;
            buffer[2] = cmd;
        }

        /// <summary>
        /// Verify cmd execute successful
        /// </summary>
        protected bool VerifyCommandAsyc(SelviTecDevice device, byte cmd)
        {
            // Success needs byte 2 to echo the command and byte 4 to equal 1; a null reply counts
            // as failure.
            Thread.Sleep(1);
            byte[] res = device.GetFeatureReport();
            if (res != null
                && res[2] == cmd
                && res[4] == 1)
            {
                return true;
            }
            return false;
        }

        protected bool Execute(SelviTecDevice device, byte[] cmd)
        {
            // With a bound of 1 this makes a single send, and a failed check waits 5 ms before
            // returning false.
            for (int i = 0; i < 1; i++)
            {
                device.SetFeatureReport(cmd);
                if (VerifyCommandAsyc(device, cmd[2])) return true;
                Thread.Sleep(5);
            }
            return false;
        }
    }
}
