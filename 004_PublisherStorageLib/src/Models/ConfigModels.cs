/*
 * Holds the shared configuration: device entries plus who last updated it and when.
 */
using System;
using System.Collections.Generic;

namespace PublisherStorageLib.Models
{
    public class ConfigModels
    {
        public List<DeviceMetaData> DeviceConfigs { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateBy { get; set; }
    }
}
