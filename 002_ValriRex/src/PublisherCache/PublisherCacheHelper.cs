using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PublisherStorageLib;
using PublisherStorageLib.Models;
using static PublisherStorageLib.Utils;

namespace ValriRex.PublisherCache
{
    /// <summary>
    /// Keeps the shared host_config.json in the ShareStorage folder under the given path: the
    /// supported devices that are present, and which host controls each of them. onChanged is
    /// called when another host writes the file.
    /// </summary>
    public class PublisherCacheHelper
    {
        private readonly ShareStorage _storage;

        public ConfigModels ConfigModels { get; private set; }

        public PublisherCacheHelper(string cachePath, Action onChanged, List<DeviceInfo> deviceInfos)
        {
            // ShareStorage needs the folder to exist.
            var folder = Path.Combine(cachePath ?? "", PublisherStorageLib.Utils.STORAGE_FOLDER_NAME);
            Directory.CreateDirectory(folder);
            _storage = new ShareStorage(folder, PublisherStorageLib.Utils.STORAGE_FILE_NAME);
            _storage.FileChangedByOthers += onChanged;
            UpdateConfigModels();
            foreach (var info in deviceInfos)
            {
                CheckAndAddDeviceMetaData(info.VendorId, info.ProductId);
            }
        }

        /// <summary>
        /// Re-reads the file. A missing file gives an empty configuration.
        /// </summary>
        public bool UpdateConfigModels()
        {
            var models = _storage.Read<ConfigModels>() ?? new ConfigModels();
            if (models.DeviceConfigs == null)
            {
                models.DeviceConfigs = new List<DeviceMetaData>();
            }
            ConfigModels = models;
            return true;
        }

        /// <summary>
        /// Adds a supported device, controlled by this host. False when it is already listed, not
        /// supported, or the write failed.
        /// </summary>
        public bool CheckAndAddDeviceMetaData(int vid, int pid)
        {
            if (FindMetaData(vid, pid) != null)
            {
                return false;
            }
            var name = GetSupportedName(vid, pid);
            if (name == null)
            {
                return false;
            }
            ConfigModels.DeviceConfigs.Add(new DeviceMetaData
            {
                DeviceName = name,
                DeviceInfo = new DeviceInfo { VendorId = vid, ProductId = pid },
                ControlledBy = HostBy.NGENUITY.ToString(),
            });
            return Save();
        }

        /// <summary>
        /// Records host as the controller of the device (adding a supported device first) and writes
        /// the file. False when the device is not supported or the write failed.
        /// </summary>
        public bool SetDeviceControl(int vid, int pid, HostBy host)
        {
            var metaData = FindMetaData(vid, pid);
            if (metaData == null)
            {
                var name = GetSupportedName(vid, pid);
                if (name == null)
                {
                    return false;
                }
                metaData = new DeviceMetaData { DeviceName = name, DeviceInfo = new DeviceInfo { VendorId = vid, ProductId = pid } };
                ConfigModels.DeviceConfigs.Add(metaData);
            }
            metaData.ControlledBy = host.ToString();
            return Save();
        }

        private bool Save()
        {
            ConfigModels.UpdateTime = DateTime.Now;
            ConfigModels.UpdateBy = HostBy.NGENUITY.ToString();
            return _storage.Write(ConfigModels);
        }

        private DeviceMetaData FindMetaData(int vid, int pid)
        {
            return ConfigModels.DeviceConfigs.FirstOrDefault(o => o.DeviceInfo != null && o.DeviceInfo.VendorId == vid && o.DeviceInfo.ProductId == pid);
        }

        /// <summary>
        /// The support list is keyed by DeviceInfo objects, so it is matched by the ids' values.
        /// </summary>
        private static string GetSupportedName(int vid, int pid)
        {
            return SUPPORT_LISTS.Where(o => o.Key.VendorId == vid && o.Key.ProductId == pid).Select(o => o.Value).FirstOrDefault();
        }
    }
}
