/*
 * Holds the USB IDs of a device, the name of a firmware file, and the latest firmware version
 * number.
 */
namespace ValriRex.Updaters
{
    public class FirmwareUpdateInfo
    {
        public ushort VID { get; set; }
        public ushort PID { get; set; }
        public string FirmwareFileName { get; set; }
        public ushort LatestFirmwareVersion { get; set; }
    }
}
