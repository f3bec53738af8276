/*
 * Sends command 0x05 with byte 9 set to 1. Only if the device echoes it with byte 4 set to 1, it
 * reads another feature report and stores byte 21 as ColorSkin.
 */
using ValriRex.Common.Devices;

namespace ValriRex.Devices.Mouse.PulsefireHaste
{
    public class CMDMSPulsefireHasteGetDeviceInfo : CMDMSPulsefireHasteBase
    {
        #region Methods

        public override void Execute(SelviTecDevice device)
        {
            //重置等待
            var data = device.CreateBuffer();
            data[1] = 0x04;
            data[2] = 0x05;
            data[9] = 1;

            device.RequestAck();
            device.SetFeatureReport(data);
            device.WaitAck();
            if(!VerifyCommandAsyc(device, data[2]))
            {
                return;
            }

            data = device.GetFeatureReport();
            if (data != null)
            {
                // ColorSkin keeps its earlier value when verification fails or the report is null.
                ColorSkin = (ColorSkins)data[21];
            }
        }

        #endregion

        #region Properties

        public ColorSkins ColorSkin { get; set; }

        #endregion
    }
}
