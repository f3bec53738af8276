/*
 * Holds a device identifier together with its mute state and volume level.
 */
namespace ValriRex.Devices
{
    public class AudioDevice
    {
        public string DeviceId { get; set; }
        public bool Muted { get; set; }
        public float Volume { get; set; }
    }
}
