/*
 * Writes the auto-off timing with code 0x02, casting the enum's underlying value to a byte in byte
 * 2, then reads one input report.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessSetPowerAutoOffTiming : CMDHSCloud2CoreWirelessBase
    {
        public Cloud2CoreWirelessPowerAutoOffTiming? PowerAutoOffTiming { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            if (PowerAutoOffTiming != null)
            {
                byte[] data = device.CreateBuffer();

                data[1] = 0x02;
                data[2] = (byte)PowerAutoOffTiming.Value;

                device.SetOutputReport(data);
                device.GetInputReport();
            }
            // Handler runs even when PowerAutoOffTiming is null and nothing was sent.
            Handler?.Invoke(this, null);
        }
    }
}
