/*
 * Writes the playback mute state with code 0x04 and byte 2 set to 1 or 0. A null Muted sends
 * nothing, and no reply is read and no Handler is called either way.
 */
namespace ValriRex.Devices.Headset.Cloud3Wireless
{
    public class CMDHSCloud3WirelessSetPlaybackMuteState : CMDHSCloud3WirelessBase
    {
        public bool? Muted { get; set; }
        public override void Execute(SelviTecDevice device)
        {
            if (Muted == null) return;

            byte[] data = device.CreateBuffer();

            data[1] = 0x04;
            data[2] = (Muted != null && Muted.Value) ? (byte)1 : (byte)0;

            device.SetOutputReport(data);
        }
    }
}
