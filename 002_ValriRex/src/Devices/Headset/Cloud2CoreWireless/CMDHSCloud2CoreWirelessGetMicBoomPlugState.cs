/*
 * Sends code 0x8C and sets Plugged to true only when reply byte 2 is 1; with no reply Plugged
 * stays null and Handler is skipped, otherwise Handler gets null.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessGetMicBoomPlugState : CMDHSCloud2CoreWirelessBase
    {
        public bool? Plugged { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x8C;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData == null) return;

            Plugged = (returnedData[2] == 1);

            Handler?.Invoke(this, null);
        }
    }
}
