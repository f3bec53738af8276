/*
 * Collects one device registry property across several devices. HidDevice.FindDevice reads
 * Property for each matching device into a native buffer and calls AddValue, which converts the
 * buffer by its registry type and stores it under the device path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static ValriRex.Common.Native.Win32API;

namespace ValriRex.Devices
{
    public class DevicePropertyKey
    {
        public SPRDP Property { get; set; }

        /// <summary>
        /// Keyed by device path. Add throws ArgumentException if the same path is added twice, for
        /// example when one instance is passed to two scans that match the same device.
        /// </summary>
        public Dictionary<string, object> Values { get; private set; } = new Dictionary<string, object>();

        internal void AddValue(string devicePath, IntPtr pBuffer, int outputSize, RegistryDataType dataType)
        {
            object value = null;
            switch (dataType)
            {
                case RegistryDataType.SZ:
                case RegistryDataType.EXPAND_SZ:
                    // The string is read as ANSI up to the first zero byte, so outputSize plays no
                    // part here.
                    value = Marshal.PtrToStringAnsi(pBuffer);
                    break;
                case RegistryDataType.BINARY:
                    // Copies exactly outputSize bytes, the size reported by the registry read; a
                    // reported 16 gives a 16-byte array.
                    value = new byte[outputSize];
                    Marshal.Copy(pBuffer, (byte[])value, 0, outputSize);
                    break;
                case RegistryDataType.DWORD:
                    break;
                case RegistryDataType.DWORD_BIG_ENDIAN:
                    break;
                case RegistryDataType.LINK:
                    break;
                case RegistryDataType.MULTI_SZ:
                    break;
                case RegistryDataType.RESOURCE_LIST:
                    break;
                case RegistryDataType.FULL_RESOURCE_DESCRIPTOR:
                    break;
                case RegistryDataType.RESOURCE_REQUIREMENTS_LIST:
                    break;
                case RegistryDataType.QWORD:
                    break;
            }
            Values.Add(devicePath, value);
        }
    }
}
