using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PublisherStorageLib;
using PublisherStorageLib.Models;
using Xunit;

namespace ValriRex.Tests
{
    public class ShareStorageTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "share-" + Guid.NewGuid().ToString("N"));

        public ShareStorageTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private static ConfigModels Sample() => new ConfigModels
        {
            DeviceConfigs = new List<DeviceMetaData>
            {
                new DeviceMetaData
                {
                    DeviceName = "SelviTec Alloy Origins",
                    DeviceInfo = new DeviceInfo { UniqueID = "hid#vid_0951&pid_16e5", VendorId = 2385, ProductId = 5861 },
                    ControlledBy = Utils.HostBy.OLS.ToString(),
                },
            },
            UpdateTime = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc),
            UpdateBy = Utils.HostBy.NGENUITY.ToString(),
        };

        [Fact]
        public void WrittenConfigurationReadsBackEqual()
        {
            var storage = new ShareStorage(folder, Utils.STORAGE_FILE_NAME);

            Assert.True(storage.Write(Sample()));
            var read = storage.Read<ConfigModels>();

            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(Sample()), Newtonsoft.Json.JsonConvert.SerializeObject(read));
        }

        [Fact]
        public void BrokenFileReadsAsDefaultAndIsDeleted()
        {
            var path = Path.Combine(folder, Utils.STORAGE_FILE_NAME);
            File.WriteAllText(path, "{\"DeviceConfigs\": [");
            var storage = new ShareStorage(folder, Utils.STORAGE_FILE_NAME);

            Assert.Null(storage.Read<ConfigModels>());
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void MissingFolderIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new ShareStorage(Path.Combine(folder, "absent"), Utils.STORAGE_FILE_NAME));
        }

        [Fact]
        public void OnlyAnotherWriterRaisesFileChangedByOthers()
        {
            var mine = new ShareStorage(folder, Utils.STORAGE_FILE_NAME);
            var other = new ShareStorage(folder, Utils.STORAGE_FILE_NAME);
            int raised = 0;
            mine.FileChangedByOthers += () => Interlocked.Increment(ref raised);

            mine.Write(Sample());
            Thread.Sleep(1500);
            Assert.Equal(0, raised);

            other.Write(Sample());
            for (int i = 0; i < 50 && raised == 0; i++) Thread.Sleep(100);
            Assert.True(raised > 0);
        }
    }
}
