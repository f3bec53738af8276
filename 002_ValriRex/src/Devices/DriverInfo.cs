/*
 * Pairs a driver file name with its version, held as a System.Version.
 */
using System;

namespace ValriRex.Devices
{
    public class DriverInfo
    {
        public string FileName { get; set; }
        public Version Version { get; set; }
    }
}
