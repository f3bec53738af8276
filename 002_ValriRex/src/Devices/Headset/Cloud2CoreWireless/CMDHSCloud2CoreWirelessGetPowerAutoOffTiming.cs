/*
 * Sends code 0x85 and stores reply byte 2 unchanged in Timing, so it ranges 0 to 255 with no
 * mapping to an enum; Handler then gets null.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessGetPowerAutoOffTiming : CMDHSCloud2CoreWirelessBase
    {
        public int? Timing { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x85;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData == null) return;

            Timing = (int)returnedData[2];

            Handler?.Invoke(this, null);
        }
    }
}
