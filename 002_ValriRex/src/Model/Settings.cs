/*
 * Keeps the application's user settings in one shared object and stores them as a versioned binary
 * file, setting.db, in a Settings folder under the app's local folder. The first access to
 * Instance builds the object, whose constructor applies defaults through Reset. Load then reads
 * the file, or writes the defaults to it if the file is absent. Serialize always writes the newest
 * layout. Deserialize reads each group of fields only when the stored version is past the one that
 * added it, so fields that an old file lacks keep their Reset values.
 */
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;


namespace ValriRex.Model
{
    public class Settings : IPersistObject
    {
        /// <summary>
        /// Two leading markers are accepted. A file starting with HEADER has no version field and
        /// is read as version 0, while HEADER1 is followed by an explicit version number; Serialize
        /// writes only HEADER1.
        /// </summary>
        private const int HEADER = 110316185;
        private const int HEADER1 = 110316192;

        public Guid ID { get; set; }


        /// <summary>
        /// Maps a device's unique ID to the name the user gave it. It is filled through
        /// SetDeviceName and stored as pairs of ID and name strings.
        /// </summary>
        private Dictionary<string, string> _deviceNames = new Dictionary<string, string>();
        /// <summary>
        /// Models of detected devices, each listed once by DetectDevice.
        /// </summary>
        private List<ValriRex.Devices.SelviTecDeviceModel> _devices = new List<Devices.SelviTecDeviceModel>();
        public List<ValriRex.Devices.SelviTecDeviceModel> LightSyncDevices { get; private set; } = new List<Devices.SelviTecDeviceModel>();

        /// <summary>
        /// Save sets this true, and Reset or SetDeviceName set it back to false, so it is false
        /// after a device-name change until the next Save.
        /// </summary>
        public bool _updated = false;


        private static Settings _instance = null;
        /// <summary>
        /// Private, so the only instance comes from Instance. Language is assigned twice, and the
        /// second value wins: the first entry of the user's Windows language preferences. Reset
        /// then assigns every default again, including that language.
        /// </summary>
        private Settings()
        {
            Language = "en-US";
            Language = Windows.System.UserProfile.GlobalizationPreferences.Languages[0].ToString();
            ID = Guid.NewGuid();
            Reset();
        }
        /// <summary>
        /// The first read creates the object and loads the stored file into it; later reads return
        /// the same object without touching the disk.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Settings();
                    _instance.Load();
                }
                return _instance;
            }
        }


        public bool DebugDisableLighting { get; set; }

        public Guid SelectedPreset { get; set; }

        public bool FirstUse { get; set; }
        public bool GamelinkActived { get; set; }
        public bool ShowDemoProducts { get; set; }
        public bool DonotShowDeletePresetTip { get; set; }

        public bool CloseTipIsOff { get; set; }
        public bool MinimizeAppWhenClosing { get; set; }
        public bool EnableAnalytics { get; set; }


        //Individual brightness
        public int DramBrightness { get; set; }
        public int KeyboardBrightness { get; set; }
        public int MouseBrightness { get; set; }
        public int MousePadBrightness { get; set; }
        public int HeadsetBrightness { get; set; }
        public int MicrophoneBrightness { get; set; }
        public int CompositeBrightness { get; set; }


        public bool HeadsetCloudAlphaSColorIsSet { get; set; }
        public bool HeadsetCloudAlphaSColorIsBlack { get; set; }

        public bool KeyboardAlloyFPSLayoutIsSet { get; set; }
        public int KeyboardAlloyFPSLayout { get; set; }

        public bool KeyboardAlloyEliteLayoutIsSet { get; set; }
        public int KeyboardAlloyEliteLayout { get; set; }

        public string Language { get; set; }

        public bool ShowNotifications { get; set; }
        public bool NotifyFirmwareUpdateAvailable { get; set; }
        public bool NotifyBatteryLowPower { get; set; }
        public bool NotifyDPIChange { get; set; }
        public bool NotifyGameChatBalance { get; set; }
        public bool NotifySurroundSoundStatus { get; set; }

        public bool LightSyncInited { get; set; }

        public bool ShowInternalAudioModuleConflictNotification { get; set; }

        public long SentryTimestamp1 { get; set; }
        public long SentryTimestamp2 { get; set; }

        public int StartCount { get; set; }
        public int AutoStartCount { get; set; }
        public bool RatingNoHint { get; set; }
        public long LastRatingTime { get; set; }
        public Version Version { get; set; }

        public int LowBatteryThreshold { get; set; }

        public List<Devices.SelviTecDeviceModel> Devices
        {
            get { return _devices; }
        }

        /// <summary>
        /// Writes the newest layout, version 37, after the HEADER1 marker. The field order must
        /// match the reading order in Deserialize exactly, because nothing in the stream names the
        /// fields.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER1);
            writer.Write(37);

            writer.Write(FirstUse);
            writer.Write(SelectedPreset.ToByteArray());
            //version 0
            writer.Write(DonotShowDeletePresetTip);
            // Brightness values are written as unsigned 4-byte integers and read back as Int32;
            // both take four bytes, so each value round-trips unchanged.
            writer.Write((UInt32)DramBrightness);
            writer.Write((UInt32)KeyboardBrightness);
            writer.Write((UInt32)MouseBrightness);
            writer.Write((UInt32)MousePadBrightness);
            writer.Write((UInt32)HeadsetBrightness);
            writer.Write((UInt32)MicrophoneBrightness);
            writer.Write((UInt32)CompositeBrightness);
            writer.Write(GamelinkActived);
            writer.Write(ShowDemoProducts);
            //version 3
            writer.Write(CloseTipIsOff);
            writer.Write(MinimizeAppWhenClosing);
            writer.Write(EnableAnalytics);
            //version 4
            writer.Write(HeadsetCloudAlphaSColorIsSet);
            writer.Write(HeadsetCloudAlphaSColorIsBlack);
            writer.Write(KeyboardAlloyFPSLayoutIsSet);
            writer.Write(KeyboardAlloyFPSLayout);
            //version 29
            writer.Write(KeyboardAlloyEliteLayoutIsSet);
            writer.Write(KeyboardAlloyEliteLayout);
            writer.Write(ShowNotifications);
            writer.Write(NotifyFirmwareUpdateAvailable);
            writer.Write(NotifyBatteryLowPower);
            writer.Write(NotifyDPIChange);
            writer.Write(NotifyGameChatBalance);
            writer.Write(NotifySurroundSoundStatus);
            writer.Write(SentryTimestamp1);
            writer.Write(SentryTimestamp2);
            //version 25
            writer.Write(StartCount);
            writer.Write(AutoStartCount);
            writer.Write(RatingNoHint);
            writer.Write(LastRatingTime);
            // The version stored here is read back by Deserialize and compared with the current
            // Version.
            writer.Write(Version.Major);
            writer.Write(Version.Minor);
            writer.Write(Version.Build);
            writer.Write(Version.Revision);
            // A null or empty Language is replaced before writing, and the replacement also stays
            // in the object.
            if (string.IsNullOrEmpty(Language))
                Language = "en-US";
            writer.Write(Language);
            // The count is written as UInt32 and read back as Int32, which uses the same four
            // bytes.
            writer.Write((UInt32)_deviceNames.Count);
            foreach (var uid in _deviceNames.Keys)
            {
                writer.Write(uid);
                writer.Write(_deviceNames[uid]);
            }
            writer.Write((int)_devices.Count);
            for (int i = 0; i < _devices.Count; i++)
                writer.Write((int)_devices[i]);
            writer.Write(DebugDisableLighting);
            // version 33
            writer.Write(LightSyncInited);
            writer.Write(LightSyncDevices.Count);
            LightSyncDevices.ForEach(o => { writer.Write((int)o); });
            //version 34
            writer.Write(LowBatteryThreshold);
            writer.Write(ShowInternalAudioModuleConflictNotification);
        }

        /// <summary>
        /// The version argument is ignored. The value used comes from the stream itself: 0 after
        /// HEADER, or the stored number after HEADER1. Any other leading value throws a
        /// FormatException, which Load catches.
        /// </summary>
        public void Deserialize(BinaryReader reader, int version)
        {
            Int32 fourcc = reader.ReadInt32();
            if (fourcc == HEADER || fourcc == HEADER1)
            {
                version = 0;
                if (fourcc == HEADER1)
                    version = reader.ReadInt32();

                FirstUse = reader.ReadBoolean();
                byte[] bid = reader.ReadBytes(16);
                SelectedPreset = new Guid(bid);
                //version 0
                DonotShowDeletePresetTip = reader.ReadBoolean();
                DramBrightness = reader.ReadInt32();
                KeyboardBrightness = reader.ReadInt32();
                MouseBrightness = reader.ReadInt32();
                // Each "version > n" block reads fields that first appear in version n+1. For
                // example, a version 5 file reads MousePadBrightness and HeadsetBrightness here
                // but not MicrophoneBrightness or CompositeBrightness, which keep their Reset
                // value of 100.
                if (version > 1)
                {
                    MousePadBrightness = reader.ReadInt32();
                    HeadsetBrightness = reader.ReadInt32();
                }
                if (version > 7)
                {
                    MicrophoneBrightness = reader.ReadInt32();
                }
                if (version > 31)
                {
                    CompositeBrightness = reader.ReadInt32();
                }
                if (version > 0)
                {
                    GamelinkActived = reader.ReadBoolean();
                    ShowDemoProducts = reader.ReadBoolean();
                }
                // Files of versions 7 to 35 hold one extra boolean here, which is read only to
                // keep the position aligned. Files of version 36 and later, including everything
                // Serialize writes, do not contain it.
                if (version > 6 && version < 36)
                {
                    reader.ReadBoolean();
                }
                if (version > 2)
                {
                    CloseTipIsOff = reader.ReadBoolean();
                    MinimizeAppWhenClosing = reader.ReadBoolean();
                }
                if (version > 8)
                {
                    EnableAnalytics = reader.ReadBoolean();
                }
                else
                {
                    // A file older than version 9 forces FirstUse back to true, overriding the
                    // value read at the start.
                    FirstUse = true;
                }
                if (version > 3)
                {
                    HeadsetCloudAlphaSColorIsSet = reader.ReadBoolean();
                    HeadsetCloudAlphaSColorIsBlack = reader.ReadBoolean();
                }
                if (version > 5)
                {
                    KeyboardAlloyFPSLayoutIsSet = reader.ReadBoolean();
                    KeyboardAlloyFPSLayout = reader.ReadInt32();
                }
                if (version > 28)
                {
                    KeyboardAlloyEliteLayoutIsSet = reader.ReadBoolean();
                    KeyboardAlloyEliteLayout = reader.ReadInt32();
                }
                if (version > 4)
                {
                    ShowNotifications = reader.ReadBoolean();
                    NotifyFirmwareUpdateAvailable = reader.ReadBoolean();
                    NotifyBatteryLowPower = reader.ReadBoolean();
                    NotifyDPIChange = reader.ReadBoolean();
                    NotifyGameChatBalance = reader.ReadBoolean();
                    NotifySurroundSoundStatus = reader.ReadBoolean();
                }
                if (version > 8)
                {
                    SentryTimestamp1 = reader.ReadInt64();
                    SentryTimestamp2 = reader.ReadInt64();
                }
                if (version > 24)
                {
                    StartCount = reader.ReadInt32();
                    AutoStartCount = reader.ReadInt32();
                    RatingNoHint = reader.ReadBoolean();
                    LastRatingTime = reader.ReadInt64();
                }
                if (version > 26)
                {
                    int major = reader.ReadInt32();
                    int minor = reader.ReadInt32();
                    int build = reader.ReadInt32();
                    int revision = reader.ReadInt32();
                    var savedVersion = new Version(major, minor, build, revision);
                    if (savedVersion < Version)
                    {
                        StartCount = 1;
                        AutoStartCount = 0;
                        RatingNoHint = false;
                        LastRatingTime = 0;
                    }
                }
                // Language and the device names are read at every version.
                Language = reader.ReadString();
                int uniqueNameCounts = reader.ReadInt32();
                // A stored count of zero clears the existing names. Otherwise each pair is merged
                // through SetDeviceName, which overwrites the name of an existing ID and skips an
                // empty ID.
                if (uniqueNameCounts == 0)
                {
                    _deviceNames.Clear();
                }
                for (int i = 0; i < uniqueNameCounts; i++)
                {
                    string uid = reader.ReadString();
                    string temp = reader.ReadString();
                    this.SetDeviceName(uid, temp);
                }
                // The stored device list replaces the one in memory rather than merging with it.
                if (version > 8)
                {
                    int deviceCounts = reader.ReadInt32();
                    _devices.Clear();
                    for (int i = 0; i < deviceCounts; i++)
                        _devices.Add((Devices.SelviTecDeviceModel)reader.ReadInt32());
                }
                // Reads and discards one boolean so that the fields after it line up.
                if (version > 21)
                {
                    reader.ReadBoolean();
                }
                // LightSync data is cleared and replaced only for files past version 32; older
                // files keep the Reset state of an empty list and LightSyncInited set to false.
                if (version > 32)
                {
                    LightSyncDevices.Clear();
                    LightSyncInited = reader.ReadBoolean();
                    var lightSyncDeviceCount = reader.ReadInt32();
                    for (int i = 0; i < lightSyncDeviceCount; i++)
                    {
                        LightSyncDevices.Add((Devices.SelviTecDeviceModel)reader.ReadInt32());
                    };
                }
                if (version > 33)
                {
                    LowBatteryThreshold = reader.ReadInt32();
                }

                // The last flag is read only if bytes remain, so a file that ends after
                // LowBatteryThreshold still loads, and the flag keeps its default of true.
                if (reader.BaseStream.Position < reader.BaseStream.Length)
                    ShowInternalAudioModuleConflictNotification = reader.ReadBoolean();
            }
            else
                throw new FormatException(GetType().ToString());
        }
        /// <summary>
        /// Restores the defaults. Load calls it before reading, so fields a file lacks keep these
        /// values, and calls it again after any failure. It does not touch the detected device
        /// list, SelectedPreset, the layout numbers, the Sentry timestamps or LastRatingTime.
        /// </summary>
        public void Reset()
        {
            DebugDisableLighting = false;
            _updated = false;
            FirstUse = true;
            DonotShowDeletePresetTip = false;
            DramBrightness = 100;
            KeyboardBrightness = 100;
            MouseBrightness = 100;
            HeadsetBrightness = 100;
            MousePadBrightness = 100;
            MicrophoneBrightness = 100;
            CompositeBrightness = 100;
            GamelinkActived = true;
            Language = Windows.System.UserProfile.GlobalizationPreferences.Languages[0].ToString();
            CloseTipIsOff = false;
            ShowDemoProducts = false;
            EnableAnalytics = true;
            HeadsetCloudAlphaSColorIsSet = false;
            HeadsetCloudAlphaSColorIsBlack = true;
            KeyboardAlloyFPSLayoutIsSet = false;
            ShowNotifications = true;
            NotifyFirmwareUpdateAvailable = true;
            NotifyBatteryLowPower = true;
            NotifyDPIChange = true;
            NotifyGameChatBalance = true;
            NotifySurroundSoundStatus = true;
            StartCount = 0;
            AutoStartCount = 0;
            RatingNoHint = false;
            Version = Common.Utils.AppVersion;
            LightSyncDevices.Clear();
            LightSyncInited = false;
            _deviceNames.Clear();
            LowBatteryThreshold = 10;
            ShowInternalAudioModuleConflictNotification = true;
        }
        /// <summary>
        /// Adds the name for a device ID or overwrites an existing one, and ignores a null or empty
        /// ID. It clears _updated, so the change counts as unsaved.
        /// </summary>
        public void SetDeviceName(string id, string text)
        {
            if (string.IsNullOrEmpty(id))
                return;
            if (!_deviceNames.ContainsKey(id))
                _deviceNames.Add(id, text);
            else
                _deviceNames[id] = text;
            _updated = false;
        }
        /// <summary>
        /// Returns the stored name, or defaultName when the ID is null, empty or unknown. It takes
        /// the same lock on this object as Save.
        /// </summary>
        public string GetDeviceName(string uniqueID, string defaultName)
        {
            lock (this)
            {
                if (string.IsNullOrEmpty(uniqueID))
                    return defaultName;
                else
                {
                    if (_deviceNames.ContainsKey(uniqueID))
                        return _deviceNames[uniqueID];
                    else
                        return defaultName;
                }
            }
        }
        /// <summary>
        /// Records a model only if it is not already listed; the lock on the list stops two callers
        /// from adding the same model at once.
        /// </summary>
        public void DetectDevice(Devices.SelviTecDeviceModel model)
        {
            lock (_devices)
            {
                if (!_devices.Contains(model))
                    _devices.Add(model);
            }
        }

        /// <summary>
        /// Runs once, from Instance. It applies defaults first and then reads the file if there is
        /// one. If there is no file, it writes the default state from ToBuffer, so the next start
        /// finds a file.
        /// </summary>
        void Load()
        {
            try
            {
                this.Reset();
                string dataFolder = System.IO.Path.Combine(Common.Utils.LocalFolder, "Settings");
                if (!System.IO.Directory.Exists(dataFolder))
                    System.IO.Directory.CreateDirectory(dataFolder);
                string f = System.IO.Path.Combine(dataFolder, "setting.db");
                if (System.IO.File.Exists(f))
                {
                    using (var fs = System.IO.File.OpenRead(f))
                    {
                        using (var reader = new System.IO.BinaryReader(fs))
                        {
                            // Passing 0 has no effect on reading, because Deserialize takes the
                            // version from the file header.
                            this.Deserialize(reader, 0);
                        }
                    }
                }
                else
                {
                    var buf = this.ToBuffer();
                    System.IO.File.WriteAllBytes(f, buf);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unknown header or a file that ends early, throws away
                // what was partly read by restoring defaults. The file itself stays on disk until
                // a Save replaces it.
                this.Reset();
            }
        }
        /// <summary>
        /// Deletes the old file, serializes into memory, and then writes all the bytes at once.
        /// </summary>
        public void Save()
        {
            lock (this)
            {
                string dataFolder = System.IO.Path.Combine(Common.Utils.LocalFolder, "Settings");
                if (!System.IO.Directory.Exists(dataFolder))
                    System.IO.Directory.CreateDirectory(dataFolder);
                string f = System.IO.Path.Combine(dataFolder, "setting.db");
                try
                {
                    // Errors while deleting or writing are caught and ignored, and _updated is set
                    // true either way.
                    if (System.IO.File.Exists(f))
                        System.IO.File.Delete(f);
                    byte[] buffer = null;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (var writer = new System.IO.BinaryWriter(ms))
                        {
                            this.Serialize(writer);
                        }
                        ms.Flush();
                        buffer = ms.ToArray();
                    }
                    System.IO.File.WriteAllBytes(f, buffer);
                }
                catch (Exception ex)
                {
                }
                _updated = true;
            }

        }

    }
}
