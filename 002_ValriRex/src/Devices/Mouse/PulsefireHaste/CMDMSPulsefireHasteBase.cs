/*
 * Shared base for Pulsefire Haste commands; it turns AP mode on by default and sets ResetLighting.
 * InitCommand, through ZeroBuffer, writes the report header: 0x07, 0x04 and the command in bytes 0
 * to 2. Both acknowledgement checks read one feature report and pass only when byte 2 echoes the
 * command and byte 4 is 1.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Mouse.PulsefireHaste
{
    public abstract class CMDMSPulsefireHasteBase : HXMouseCommand
    {
        #region Construtor methods

        public CMDMSPulsefireHasteBase()
        {
            IsApMode = true;
            ResetLighting = true;
        }

        #endregion

        #region Properties

        public bool IsApMode { get; set; }

        #endregion

        #region Protected methods

        /// <summary>
        /// The timeout is a fixed sleep in milliseconds before a single read, not a polling limit.
        /// </summary>
        protected bool WaitAckAsync(SelviTecDevice device, byte cmd, int timeout)
        {

            Thread.Sleep(timeout);

            var data = device.GetFeatureReport();
            if (data != null)
            {
                if (data[2] == cmd && data[4] == 1)
                {
                    return true;
                }
            }

            return false;

        }
        protected bool VerifyCommandAsyc(SelviTecDevice device, byte cmd)
        {
            var data = device.GetFeatureReport();
            if (data != null)
            {
                if (data[2] == cmd && data[4] == 1)
                {
                    return true;
                }
            }

            return false;
        }
        protected bool WaitAckAsync(SelviTecDevice device, byte cmd)
        {
            return WaitAckAsync(device, cmd, 10);
        }
        protected void ZeroBuffer(byte[] buffer)
        {
            Utils.ZeroBuffer(buffer);
            buffer[0] = 0x07;
        }

        /// <summary>
        /// ZeroBuffer must run first, or it would wipe bytes 1 and 2.
        /// </summary>
        protected void InitCommand(byte[] buffer, byte cmd)
        {
            ZeroBuffer(buffer);
            buffer[1] = 0x04;
            buffer[2] = cmd;
        }

        #endregion

    }
}
