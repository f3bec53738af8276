/*
 * Sends a fixed output report that turns the head-mount indicators on or off from Status, then
 * reads one input report without keeping its result.
 */
namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// Class for settng the working status of indicators in ResolverUltra's head mount
    /// </summary>
    public class CMDHSResolverUltraSSetLEDStatus : CMDHSResolverUltraSBase
    {
        /// <summary>
        /// True leaves byte 19 as CreateBuffer returned it; false sets it to 0x01.
        /// </summary>
        public bool Status { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            var buffer = device.CreateBuffer();
            buffer[0] = 0x06;
            buffer[2] = 0x0D;
            buffer[4] = 0x9A;
            buffer[5] = 0x10;
            buffer[7] = 0x68;
            buffer[8] = 0x4A;
            buffer[9] = 0x8E;
            buffer[14] = 0xAA;
            buffer[15] = 0x09;
            buffer[16] = 0x02;
            buffer[17] = 0x02;
            // Only the false case writes a value, so the on and off reports differ in byte 19
            // alone.
            if (Status == false)
            {
                buffer[19] = 0x01;
            }

            device.SetOutputReport(buffer);

            device.GetInputReport();
        }
    }
}
