using System.Drawing;

namespace ValriRex.Monitors
{
    /// <summary>
    /// One display as the watcher lists it, for the screen mirror geometry.
    /// </summary>
    public class MonitorInfo
    {
        public double ScaleRate { get; set; }
        public DisplayInfo DisplayInfo { get; set; }
        public string FriendlyDeviceName { get; set; }
        public string ModelName { get; set; }
        public string DevicePath { get; set; }
    }

    public class DisplayInfo
    {
        /// <summary>
        /// Position and size on the desktop, in pixels.
        /// </summary>
        public Rectangle Monitor { get; set; }
        public bool IsPrimary { get; set; }
    }
}
