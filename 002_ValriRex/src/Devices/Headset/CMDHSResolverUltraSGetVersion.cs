/*
 * Builds a fixed output report in a buffer from the device, sends it, then reads one input report,
 * whose result is not kept here.
 */
namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// Class for getting device firmware version.
    /// </summary>
    public class CMDHSResolverUltraSGetVersion : CMDHSResolverUltraSBase
    {
        public override void Execute(SelviTecDevice device)
        {
            // Bytes not assigned below keep whatever CreateBuffer put in them.
            var buffer = device.CreateBuffer();
            buffer[0] = 0x06;
            buffer[2] = 0x0D;
            buffer[4] = 0x03;
            buffer[5] = 0x01;
            buffer[7] = 0x23;
            buffer[8] = 0x2D;
            buffer[9] = 0xB3;
            device.SetOutputReport(buffer);

            device.GetInputReport();
        }
    }
}
