/*
 * Reads the pairing ID from the device into ID with one 0x57 request. When no response comes back,
 * ID stays at 0 and the failure is logged.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Mouse
{
    public class CMDMSPulsefireDartGetPairID : CMDMSPulsefireDartBase
    {
        public CMDMSPulsefireDartGetPairID()
        {
            ID = 0;
        }
        public int ID { get; set; }
        public override void Execute(SelviTecDevice device)
        {
            var buffer = new byte[65];
            buffer[1] = 0x57;
            buffer[2] = 0x13;
            // The two listed device identifiers use subcommand 0x12 instead of 0x13.
            if (SelviTecDeviceUtils.IsDevice(device.ProductID, new string[] { "HID#VID_0951&PID_16E1&MI_02", "HID#VID_03F0&PID_068E&MI_02" }))
            {
                buffer[2] = 0x12;
            }
            buffer[3] = 0x01;
            var result = Execute(device, buffer, true);
            // A non-null response holds the ID starting at byte 7, which Utils.BytesToInt reads.
            if (result != null)
            {
                //57120c010400000000f24601d7
                ID = Utils.BytesToInt(result, 7);
            }
            else
            {
                Logger.WriteLine("Pulsefire Dart: Could not obtain Pair ID");
            }
        }
    }
}
