using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ValriRexGeneralHelper.Models.HID;

namespace ValriRexGeneralHelper.Common
{
    /// <summary>
    /// Path matching and parsing for the helper. The text rules are 002's (ValriRex.Common.Utils),
    /// so both programs read a device path the same way.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// True when one of the patterns is found in the text, ignoring case and culture. The
        /// patterns are regular expressions, as in 002; a device path pattern matches as written.
        /// </summary>
        public static bool IsCultureInvariantMatch(string text, params string[] patterns)
        {
            return ValriRex.Common.Utils.IsCultureInvariantMatch(text, patterns);
        }

        public static bool IsSupportedDevice(string devicePath, List<string> supportedDevicePaths)
        {
            return IsCultureInvariantMatch(devicePath, supportedDevicePaths.ToArray());
        }

        /// <summary>
        /// The interface named by a WM_DEVICECHANGE arrival or removal message, or null when the
        /// message does not carry a device interface.
        /// </summary>
        public static HidDeviceInfo ParseWindowMessageToHidDeviceInfo(ref Message m)
        {
            if (m.LParam == System.IntPtr.Zero)
            {
                return null;
            }
            var dbi = Marshal.PtrToStructure<Win32APIs.DeviceBroadcastInterface>(m.LParam);
            if (dbi.dbcc_devicetype != Win32APIs.DBT_DEVTYP_DEVICEINTERFACE)
            {
                return null;
            }
            var devicePath = GetUniversalString(dbi.dbcc_name);
            ParseVIDPID(devicePath, out ushort vid, out ushort pid);
            return new HidDeviceInfo(vid, pid, devicePath);
        }

        public static string GetUniversalString(byte[] unicodeBuffer)
        {
            return ValriRex.Common.Utils.GetUniversalString(unicodeBuffer);
        }

        public static bool ParseVIDPID(string deviceId, out ushort vid, out ushort pid)
        {
            return ValriRex.Common.Utils.ParseVIDPID(deviceId, out vid, out pid);
        }
    }
}
