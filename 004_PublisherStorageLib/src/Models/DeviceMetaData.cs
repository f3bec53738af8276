/*
 * Pairs a device name and identity with a ControlledBy value.
 */
namespace PublisherStorageLib.Models
{
    public class DeviceMetaData
    {
        public string DeviceName { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public string ControlledBy { get; set; }
    }
}
