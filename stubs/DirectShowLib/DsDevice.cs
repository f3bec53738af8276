// Stand-in for DirectShowLib (DsDevice, FilterCategory): the video input devices are the simulated
// cameras of the Media Foundation stand-in libmfplat.so (stubs/native/mfplat.c), read through its
// mfstub_device_count/mfstub_device_path exports, so both lookups see the same devices in the same
// order.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        [DllImport("mfplat.dll")]
        private static extern int mfstub_device_count();

        [DllImport("mfplat.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr mfstub_device_path(int index);

        public string DevicePath { get; private set; }

        private DsDevice(string devicePath)
        {
            DevicePath = devicePath;
        }

        /// <summary>
        /// Only the video input category has devices here; any other category is empty.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            if (filterCategory != FilterCategory.VideoInputDevice)
            {
                return new DsDevice[0];
            }
            int count = mfstub_device_count();
            var devices = new DsDevice[count];
            for (int i = 0; i < count; i++)
            {
                devices[i] = new DsDevice(Marshal.PtrToStringUni(mfstub_device_path(i)));
            }
            return devices;
        }
    }
}
