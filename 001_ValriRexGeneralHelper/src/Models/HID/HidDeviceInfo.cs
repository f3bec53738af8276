/*
 * Plain record of a HID interface's vendor ID, product ID and device path, as built by
 * DeviceDetection.
 */
namespace ValriRexGeneralHelper.Models.HID
{
    public class HidDeviceInfo : IDeviceInfo
    {
        public HidDeviceInfo(int vid, int pid, string devicePath)
        {
            VID = vid;
            PID = pid;
            DevicePath = devicePath;
        }

        // Vendor ID
        public int VID { get; }
        public int PID { get; }
        public string DevicePath { get; set; }
    }
}
