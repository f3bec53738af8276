/*
 * Writes the microphone mute state with code 0x03 and byte 2 set to 1 or 0, then reads one input
 * report and calls Handler with null.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessSetMicMuteState : CMDHSCloud2CoreWirelessBase
    {
        public bool? Muted { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            Logger.WriteLine($"CMDHSCloud2CoreWirelessSetMicMuteState.Execute(), deviceID: {device.DeviceID}, deviceType: {device.DeviceType}, muted: {Muted}");
            // The log line is written first. A null Muted then sends nothing and does not call
            // Handler.
            if (Muted != null)
            {
                byte[] data = device.CreateBuffer();
                data[1] = 0x03;
                data[2] = (Muted != null && Muted.Value) ? (byte)1 : (byte)0;

                device.SetOutputReport(data);
                device.GetInputReport();
                Handler?.Invoke(this, null);
            }
        }
    }
}
