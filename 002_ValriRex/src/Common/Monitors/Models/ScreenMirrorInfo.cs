/*
 * A monitor available for screen mirroring. IsPrimary is what ScreenMirrorConfigs uses to pick the
 * default, and MirrorRange gives a rectangle by position and size.
 */
namespace ValriRex.Common.Monitors.Models
{
    public class ScreenMirrorInfo
    {
        public bool IsPrimary { get; set; }

        public string FriendlyDeviceName { get; set; }

        public string ModelName { get; set; }

        public string DevicePath { get; set; }

        public MirrorRange Mirror { get; set; }
    }

    public class MirrorRange
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public int X { get; set; }

        public int Y { get; set; }
    }
}
