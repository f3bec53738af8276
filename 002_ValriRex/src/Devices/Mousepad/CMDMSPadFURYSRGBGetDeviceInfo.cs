/*
 * Sends command 0x05 in class 4 with byte 9 set to 1 and, once the device echoes it, reads one
 * more feature report.
 */
namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYSRGBGetDeviceInfo : CMDMSPadFURYSRGBCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte[] cmd = device.CreateBuffer();
            cmd[1] = 0x4;
            cmd[2] = 0x5;
            cmd[9] = 0x1;

            if (!Execute(device, cmd)) return;

            var buffer = device.GetFeatureReport();
        }
    }
}
