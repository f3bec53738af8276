/*
 * Identifies a device by a unique ID plus vendor and product numbers.
 */
using System;

namespace PublisherStorageLib.Models
{
    public class DeviceInfo
    {
        public String UniqueID { get; set; }
        public int VendorId { get; set; }
        public int ProductId { get; set; }
    }
}
