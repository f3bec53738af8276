/*
 * Sends command 0x66 in AP mode or 0x56 otherwise, with byte 9 set to 1. A failed acknowledgement
 * ends the call; otherwise, after 50 ms, one more feature report is read into the local buffer.
 */
using System.Threading;

namespace ValriRex.Devices.Mouse.PulsefireHaste
{
    public class CMDMSPulsefireHasteGetProfile : CMDMSPulsefireHasteBase
    {
        #region Properties

        #endregion

        #region Methods

        public override void Execute(SelviTecDevice device)
        {
            //重置等待
            var data = device.CreateBuffer();
            data[1] = 0x04;
            data[2] = (byte)(IsApMode ? 0x66 :0x56);
            data[9] = 1;

            device.RequestAck();
            device.SetFeatureReport(data);
            device.WaitAck();
            if(!VerifyCommandAsyc(device, data[2]))
            {
                return;
            }

            Thread.Sleep(50);
            data = device.GetFeatureReport();
        }
        #endregion
    }
}
