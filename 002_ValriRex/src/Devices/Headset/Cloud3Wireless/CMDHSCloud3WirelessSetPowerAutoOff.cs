/*
 * Writes the auto-off timing with code 0x02, putting the enum value cast to a byte in byte 2. A
 * null value sends nothing, and neither a reply read nor Handler follows.
 */
namespace ValriRex.Devices.Headset.Cloud3Wireless
{
    public class CMDHSCloud3WirelessSetPowerAutoOff : CMDHSCloud3WirelessBase
    {
        public Cloud3WirelessPowerAutoOffTiming? PowerAutoOffTiming { get; set; }
        public override void Execute(SelviTecDevice device)        {
            if (PowerAutoOffTiming == null) return;

            byte[] data = device.CreateBuffer();

            data[1] = 0x02;
            data[2] = (byte)PowerAutoOffTiming.Value;

            device.SetOutputReport(data);
        }
    }
}
