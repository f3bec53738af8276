/*
 * Holds the shared file's folder and file names, a table mapping vendor and product id pairs to
 * device display names, and a nested enum of host values.
 */
using PublisherStorageLib.Models;
using System.Collections.Generic;

namespace PublisherStorageLib
{
    public class Utils
    {
        /// <summary>
        /// These two names match the folder and file parameters that the ShareStorage constructor
        /// takes.
        /// </summary>
        public const string STORAGE_FOLDER_NAME = "ShareStorage";
        public const string STORAGE_FILE_NAME = "host_config.json";

        /// <summary>
        /// Several id pairs map to the same name, with up to four pairs for one device, and
        /// UniqueID is left unset on every key. DeviceInfo defines no equality of its own, so
        /// lookups compare key references rather than the id values.
        /// </summary>
        public static IReadOnlyDictionary<DeviceInfo, string> SUPPORT_LISTS = new Dictionary<DeviceInfo, string>
        {
            // Pulsefire Surge
            { new DeviceInfo { VendorId = 2385, ProductId = 5843 }, "SelviTec Pulsefire Surge" },
            { new DeviceInfo { VendorId = 1008, ProductId = 1168 }, "SelviTec Pulsefire Surge" },

            // Pulsefire Haste
            { new DeviceInfo { VendorId = 2385, ProductId = 5927 }, "SelviTec Pulsefire Haste" },
            { new DeviceInfo { VendorId = 1008, ProductId = 3983 }, "SelviTec Pulsefire Haste" },

            // Alloy Elite 2
            { new DeviceInfo { VendorId = 2385, ProductId = 5905 }, "SelviTec Alloy Elite 2" },
            { new DeviceInfo { VendorId = 1008, ProductId = 1423 }, "SelviTec Alloy Elite 2" },

            // Alloy Origins
            { new DeviceInfo { VendorId = 2385, ProductId = 5861 }, "SelviTec Alloy Origins" },
            { new DeviceInfo { VendorId = 1008, ProductId = 1425 }, "SelviTec Alloy Origins" },

            // Alloy Origins Core
            { new DeviceInfo { VendorId = 2385, ProductId = 5862 }, "SelviTec Alloy Origins Core" },
            { new DeviceInfo { VendorId = 1008, ProductId = 2447 }, "SelviTec Alloy Origins Core" },

            // QuadCast S
            { new DeviceInfo { VendorId = 2385, ProductId = 5919 }, "SelviTec QuadCast S" },
            { new DeviceInfo { VendorId = 1008, ProductId = 3979 }, "SelviTec QuadCast S" },
            { new DeviceInfo { VendorId = 1008, ProductId = 652 }, "SelviTec QuadCast S" },
            { new DeviceInfo { VendorId = 1008, ProductId = 1164 }, "SelviTec QuadCast S" },

            // Pulsefire Mat
            { new DeviceInfo { VendorId = 2385, ProductId = 5953 }, "SelviTec Pulsefire Mat" },
            { new DeviceInfo { VendorId = 1008, ProductId = 3981 }, "SelviTec Pulsefire Mat" },

            // Pulsefire Haste Wireless
            { new DeviceInfo { VendorId = 1008, ProductId = 654 }, "SelviTec Pulsefire Haste Wireless" },
            { new DeviceInfo { VendorId = 1008, ProductId = 1166 }, "SelviTec Pulsefire Haste Wireless" },
        };

        /// <summary>
        /// Nested in Utils, so it is referenced as Utils.HostBy; by declaration order NGENUITY is 0
        /// and OLS is 1.
        /// </summary>
        public enum HostBy
        {
            NGENUITY,
            OLS
        };
    }
}
