/*
 * Writes the playback mute state with code 0x04 and byte 2 set to 1 when muted, else 0. It then
 * reads and discards one reply and calls Handler. A null value sends nothing and skips Handler.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessSetPlaybackMuteState : CMDHSCloud2CoreWirelessBase
    {
        public bool? PlaybackMuteState { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            if (PlaybackMuteState != null)
            {
                byte[] data = device.CreateBuffer();
                data[1] = 0x04;
                data[2] = (PlaybackMuteState != null && PlaybackMuteState.Value) ? (byte)1 : (byte)0;

                device.SetOutputReport(data);
                device.GetInputReport();
                Handler?.Invoke(this, null);
            }
        }
    }
}
