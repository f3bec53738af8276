/*
 * Sends code 0x87 and sets Muted to true only when reply byte 2 is 1; with no reply Muted stays
 * null and Handler is skipped, otherwise Handler gets null.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessGetPlaybackMuteState : CMDHSCloud2CoreWirelessBase
    {
        public bool? Muted { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x87;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData == null) return;

            Muted = (returnedData[2] == 1);
            Handler?.Invoke(this, null);
        }
    }
}
