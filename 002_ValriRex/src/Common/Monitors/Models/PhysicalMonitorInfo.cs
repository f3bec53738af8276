/*
 * Describes one physical monitor by ID, description, names, an IntPtr kept in VCP_Handle, and raw
 * wallpaper bytes.
 */
using System;

namespace ValriRex.Common.Monitors.Models
{
    public class PhysicalMonitorInfo
    {
        public string DeviceID { get; set; }

        public string Description { get; set; }

        public IntPtr VCP_Handle { get; set; }

        public string FriendlyDeviceName { get; set; }

        public string ModelName { get; set; }

        public byte[] WallpaperBuffers { get; set; }
    }
}
