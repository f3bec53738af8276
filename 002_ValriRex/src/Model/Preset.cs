/*
 * Holds one lighting and device preset plus the shared, process-wide list of presets, and moves
 * both between memory, binary files under the local folder, and an export package. LoadPresets
 * must run first: it reads every .hxp file under Presets, the Master.hxp base preset and the saved
 * selection, and Presets, CurrentPreset and FindPresetByID read what it filled in. A preset
 * serializes as a basic block (header, version, timestamp, name, ID, color lists, game links)
 * followed by each device sub-preset. Export and Import wrap that block with icon JPEGs and
 * game-link data. Icon properties ignore the value assigned and resolve to a file keyed by ID or
 * to a bundled default image.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Model.Composite;
using ValriRex.Model.Dram;
using ValriRex.Model.Headset;
using ValriRex.Model.Keyboard;
using ValriRex.Model.Microphone;
using ValriRex.Model.Mouse;
using ValriRex.Model.MousePad;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace ValriRex.Model {
    /// <summary>
    /// Implements IPersistObject through Save(BinaryWriter) and Load(BinaryReader). Many members
    /// lock on the instance, so a caller that locks a preset is blocked against Save, ToBytes and
    /// Updated on other threads.
    /// </summary>
    public class Preset : IPersistObject {
        /// <summary>
        /// Equals 7 shifted left 24 bits, that is 117440512. Passing it as the version argument to
        /// Deserialize is the only way to keep the icon URIs; Load passes VERSION, so every Load
        /// resets them.
        /// </summary>
        public const Int32 INPRO_VERSION = 7 << 24;
        /// <summary>
        /// Written by SerializeBasic into every saved preset. Readers branch on the stored value:
        /// below 20 is the old layout, above 31 adds Composite, and above 35 drops the Dram block.
        /// </summary>
        public const Int32 VERSION = 37;
        /// <summary>
        /// Magic value that opens each serialized preset. Deserialize and LoadBasicBuffer throw
        /// FormatException when the first Int32 differs.
        /// </summary>
        const Int32 HEADER = 0x4D2C83CE;
        /// <summary>
        /// Magic value that opens an Export package, checked by Import before anything else is
        /// read.
        /// </summary>
        const Int32 HEADER_ALL = 0x7D6583CA;
        /// <summary>
        /// Version read by the most recent Deserialize. It stays 0 when the header check fails, and
        /// LoadPresets sends it with corruption reports.
        /// </summary>
        private Int32 _loadVersion = 0;

        /// <summary>
        /// Static state shared by the whole process. _presets is replaced by each LoadPresets call,
        /// and the other three lists are built lazily by their getters.
        /// </summary>
        static Preset _currentPreset;
        static ObservableCollection<Preset> _presets;
        static ObservableCollection<Preset> _hxPresets;
        static ObservableCollection<Preset> _gamePresets;
        static ObservableCollection<Preset> _teamPresets;
        static Preset _basePreset;

        /// <summary>
        /// Keys every file the preset owns: Presets/{ID}.hxp, the four PresetIcons/{ID}_WxH.jpg
        /// files and snapshots. Import and ForceReset assign a fresh GUID, so files written under
        /// the old ID no longer match.
        /// </summary>
        public Guid ID { get; set; }
        /// <summary>
        /// When true, Save writes Master.hxp in the local folder instead of a file in the Presets
        /// directory. Only BasePreset and the base preset built in LoadPresets set it.
        /// </summary>
        public bool IsMaster { get; private set; }
        /// <summary>
        /// DateTime ticks at creation or import, saved with the preset. LoadPresets sorts by it,
        /// oldest first.
        /// </summary>
        public Int64 Timestamp { get; set; }
        public static event TypedEventHandler<Object, Preset> CurrentPresetChanged;
        /// <summary>
        /// Marks any preset assigned here as master, so its later saves go to Master.hxp. Assigning
        /// null throws when IsMaster is set.
        /// </summary>
        public static Preset BasePreset {
            get { return _basePreset; }
            set {
                _basePreset = value;
                _basePreset.IsMaster = true;

            }
        }


        public static Preset CurrentPreset {
            get {
                // Falls back lazily to the first loaded preset. This needs LoadPresets to have
                // filled Presets with at least one item, and the fallback fires no event and
                // stores no setting.
                if (_currentPreset == null) {
                    _currentPreset = Presets[0];
                }
                return _currentPreset;
            }
            set {
                // Nothing happens when the same instance is assigned again. Otherwise listeners
                // are told first, then the selection is stored, then the preset is pushed to every
                // device.
                if (_currentPreset != value) {
                    _currentPreset = value;
                    if (CurrentPresetChanged != null) {
                        CurrentPresetChanged(null, value);
                    }
                    if (_currentPreset != null) {
                        // Stored so the next LoadPresets can find this preset again by ID. When
                        // the base preset is chosen its ID is not in Presets, so the next start
                        // falls back to the base preset again.
                        Settings.Instance.SelectedPreset = _currentPreset.ID;
                    }
                    // Gets the assigned value even when it is null. The null check above guards
                    // only the settings write.
                    SelviTecCenter.Center.ApplyPresetToAllDevices(value);
                }
            }
        }

        public event EventHandler PresetReset;
        /// <summary>
        /// Raises PresetReset with empty arguments and this preset as sender; it does nothing when
        /// no handler is attached.
        /// </summary>
        public void OnPresetReset() {
            if (PresetReset != null) {
                PresetReset.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Null until LoadPresets runs. After that it holds the user presets in timestamp order,
        /// without the base preset.
        /// </summary>
        public static ObservableCollection<Preset> Presets {
            get {
                return _presets;
            }
        }

        /// <summary>
        /// Built once on first access. Each entry is a new Preset with a fresh GUID and default
        /// settings, and only Name differs from the defaults.
        /// </summary>
        public static ObservableCollection<Preset> SelviTecPresets {
            get {
                if (_hxPresets == null) {
                    _hxPresets = new ObservableCollection<Preset>() {
                        new Preset() {
                             Name="SelviTec Red"
                        },
                        

                        new Preset() {
                             Name="Rainbow Unicorns"
                        },
                        new Preset() {
                             Name="Bernard didn't like this one"
                        },
                        new Preset() {
                             Name = "The Original SelviTec Flame"
                        },
                        new Preset() {
                             Name="Go Lakers!"
                        },
                        new Preset() {
                             Name="MX FTW!"
                         },
                        new Preset() {
                             Name= "Morgan's Favorite"
                         },

                        new Preset() {
                            Name ="Emergency Services"
                        },

                        new Preset() {
                            Name ="Rainbow Unicorns from Space"
                        }
                    };
                }
                return _hxPresets;
            }
        }

        /// <summary>
        /// Restores default colors and device settings. ID, Name, Timestamp and GameLinks are left
        /// unchanged.
        /// </summary>
        public void Reset() {
            // These assignments do not store null: each icon setter resolves a file under the
            // current ID or a default image, so this refreshes the icons.
            LargeIcon = null;
            MasterIcon = null;
            SmallIcon = null;
            ListIcon = null;
            // Clearing first makes Reset repeatable without stacking a second set of defaults.
            DefaultGradientColors.Clear();
            DefaultSolidColors.Clear();
            DefaultTwoSolidColors.Clear();
            // Ten preset colors go in order, from red (255, 0, 0) around to pink (255, 0, 158),
            // before the add placeholder.
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(255, 0, 0)));
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(255, 151, 0)));
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(206, 255, 0)));
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(50, 255, 0)));
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(0, 255, 103)));
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(0, 255, 255)));
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(0, 104, 255)));
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(43, 0, 255)));
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(205, 0, 255)));
            DefaultSolidColors.Add(new ColorItem(ValriRex.Common.Color.FromRGB(255, 0, 158)));
            // The IsAdd item is the list's add-new slot rather than a color. SerializeBasic skips
            // such items, and DeserializeBasic puts one back.
            DefaultSolidColors.Add(new ColorItem() { IsAdd = true });

            // The gradient and two-color lists start with only the add placeholder.
            DefaultGradientColors.Add(new ColorItem() { IsAdd = true });
            DefaultTwoSolidColors.Add(new ColorItem() { IsAdd = true });

            // Each device sub-preset restores its own defaults. Composite is reset as well, even
            // though Dram is no longer serialized.
            this.Keyboard.Reset();
            this.Mouse.Reset();
            this.Dram.Reset();
            this.Headset.Reset();
            Mousepad.Reset();
            this.Microphone.Reset();
            this.Composite.Reset();
        }

        /// <summary>
        /// Built once on first access, and like SelviTecPresets only the names differ from a
        /// default preset.
        /// </summary>
        public static ObservableCollection<Preset> GamePresets {
            get {
                if (_gamePresets == null) {
                    _gamePresets = new ObservableCollection<Preset>() {
                        new Preset() {
                            Name = "Counter-Strike : Global Offensive"
                        },
                        new Preset() {
                            Name = "Destiny 2"
                        },

                        new Preset() {
                            Name=  "Diablo III"
                        },
                        new Preset() {
                            Name = "Divinity: Original Sin"
                        },

                        new Preset() {
                            Name = "DotA 2"
                        },

                        new Preset() {
                            Name = "Fallout 4"
                        },
                        new Preset() {
                            Name = "Firewatch"
                        },
                        new Preset() {
                            Name = "Fortnite"
                        },
                        new Preset() {
                            Name = "Friday the 13th"
                        },
                        new Preset() {
                            Name = "Grand Theft Auto V"
                        },
                        new Preset() {
                            Name= "H1Z1 King of the Kill"
                        },
                        new Preset() {
                            Name = "Hearthstone"
                        },
                        new Preset() {
                            Name ="Heroes of the Storm"
                        },
                        new Preset() {
                            Name = "League of Legends"
                        },
                        new Preset() {
                            Name = "Minecraft"
                        },
                        new Preset() {
                            Name = "Overwatch"
                        }



                    };
                }
                return _gamePresets;
            }
        }

        /// <summary>
        /// Built once on first access. It holds a shorter list of named default presets, separate
        /// from GamePresets.
        /// </summary>
        public static ObservableCollection<Preset> TeamPresets {
            get {
                if (_teamPresets == null) {
                    _teamPresets = new ObservableCollection<Preset>() {
                        new Preset() {
                            Name = "Counter-Strike : Global Offensive"
                        },
                        new Preset() {
                            Name = "Destiny 2"
                        },

                        new Preset() {
                            Name=  "Diablo III"
                        },
                        new Preset() {
                            Name = "Divinity: Original Sin"
                        },

                        new Preset() {
                            Name = "DotA 2"
                        },

                        new Preset() {
                            Name = "Fallout 4"
                        },
                        new Preset() {
                            Name = "Firewatch"
                        },
                        new Preset() {
                            Name = "Fortnite"
                        },
                        new Preset() {
                            Name = "Friday the 13th"
                        },
                        new Preset() {
                            Name = "Grand Theft Auto V"
                        },
                        new Preset() {
                            Name= "H1Z1 King of the Kill"
                        }
                    };
                }
                return _teamPresets;
            }
        }

        /// <summary>
        /// Saved color swatches for solid effects. After Reset or load the list ends with an IsAdd
        /// placeholder unless it already holds 20 or more items.
        /// </summary>
        public ObservableCollection<ColorItem> DefaultSolidColors {
            get; private set;
        }

        public ObservableCollection<ColorItem> DefaultGradientColors {
            get; private set;
        }

        public ObservableCollection<ColorItem> DefaultTwoSolidColors {
            get; private set;
        }

        /// <summary>
        /// Game links saved with the preset. Their extra data lives in GameLinks/{link ID} files,
        /// which Export and Import carry along.
        /// </summary>
        public ObservableCollection<GameLink> GameLinks {
            get; private set;
        }

        /// <summary>
        /// Returns true for a null or empty keyword, so an empty search lists everything.
        /// </summary>
        public bool Match(String keyword) {
            if (string.IsNullOrEmpty(keyword)) {
                return true;
            }

            // Case-insensitive substring test. For example, "dota" lowercased is found inside
            // "dota 2", so a preset named "DotA 2" matches.
            return Name.ToLowerInvariant().IndexOf(keyword.ToLowerInvariant()) > -1;

        }

        /// <summary>
        /// Round-trips through Export and Import in memory. The copy therefore gets a new ID and
        /// timestamp, icon files copied under that ID, and no game link whose executable already
        /// appears in any preset in Presets. Presets must be loaded, because Import reads it.
        /// </summary>
        public Preset Clone() {
            Preset preset = null;
            byte[] buffer = null;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                Export(ms);
                buffer = ms.ToArray();
            }
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
                preset = Import(ms);
            }

            return preset;
        }

        /// <summary>
        /// Sub-preset objects are created once in the constructor and replaced only by the setters
        /// of Microphone and Composite. Deserialize and Reset change them in place.
        /// </summary>
        public Model.Keyboard.KeyboardPreset Keyboard { get; private set; }
        public Model.Mouse.MousePreset Mouse { get; private set; }
        public Model.Dram.DramPreset Dram { get; private set; }
        public Model.MousePad.MousePadPreset Mousepad { get; private set; }

        public Model.Headset.HeadsetPreset Headset { get; private set; }

        public Model.Microphone.MicrophonePreset Microphone {
            get; set;
        }

        public Model.Composite.CompositePreset Composite {
            get; set;
        }

        /// <summary>
        /// Order matters here. ID and every collection and sub-preset must exist before Reset runs,
        /// because Reset clears the lists, resets the sub-presets and resolves icon files by ID.
        /// </summary>
        public Preset() {
            ID = Guid.NewGuid();
            Keyboard = new ValriRex.Model.Keyboard.KeyboardPreset();
            Mouse = new Mouse.MousePreset();
            Dram = new Dram.DramPreset();
            Mousepad = new MousePad.MousePadPreset();
            Headset = new Headset.HeadsetPreset();
            Microphone = new Microphone.MicrophonePreset();
            Composite = new Composite.CompositePreset();
            DefaultSolidColors = new ObservableCollection<ColorItem>();
            DefaultGradientColors = new ObservableCollection<ColorItem>();
            DefaultTwoSolidColors = new ObservableCollection<ColorItem>();
            GameLinks = new ObservableCollection<GameLink>();
            // Creation time in ticks; LoadPresets uses it for ordering.
            Timestamp = DateTime.Now.Ticks;
            SyncIcon = null;
            Reset();
        }

        /// <summary>
        /// Always passes VERSION as the version argument, which is not INPRO_VERSION, so every load
        /// refreshes the icon URIs.
        /// </summary>
        public void Load(BinaryReader reader) {
            Deserialize(reader, VERSION);
        }

        /// <summary>
        /// Reads the fields written by SerializeBasic after its header and version, so the caller
        /// must have consumed those two Int32 values. It appends to the lists without clearing
        /// them, so callers clear first.
        /// </summary>
        public void DeserializeBasic(BinaryReader reader, Int32 ver) {
            Timestamp = reader.ReadInt64();
            Name = reader.ReadString();
            ID = new Guid(reader.ReadBytes(16));
            // The read order (gradient, solid, two-color, links) must mirror SerializeBasic
            // exactly, or every later field is misread.
            Utils.DeserializePersistObjects<ColorItem>(DefaultGradientColors, reader, ver);
            Utils.DeserializePersistObjects<ColorItem>(DefaultSolidColors, reader, ver);
            Utils.DeserializePersistObjects<ColorItem>(DefaultTwoSolidColors, reader, ver);
            Utils.DeserializePersistObjects<GameLink>(GameLinks, reader, ver);
            // Stored lists exclude the placeholder, so one is appended when the list is under 20
            // items. For example, 10 saved colors load as 11 items; 20 saved colors get no add
            // slot.
            if (DefaultSolidColors.Count < 20) {
                var item = DefaultSolidColors.FirstOrDefault(o => o.IsAdd);
                if (item == null) {
                    DefaultSolidColors.Add(new ColorItem() { IsAdd = true });
                }
            }

            if (DefaultGradientColors.Count < 20) {
                var item = DefaultGradientColors.FirstOrDefault(o => o.IsAdd);
                if (item == null) {
                    DefaultGradientColors.Add(new ColorItem() { IsAdd = true });
                }
            }

            if (DefaultTwoSolidColors.Count < 20) {
                var item = DefaultTwoSolidColors.FirstOrDefault(o => o.IsAdd);
                if (item == null) {
                    DefaultTwoSolidColors.Add(new ColorItem() { IsAdd = true });
                }
            }
        }

        /// <summary>
        /// Rebuilds this preset from a stream written by Serialize or by older layouts. The stored
        /// version, not the version argument, decides the layout; the argument only decides whether
        /// icons are refreshed.
        /// </summary>
        public void Deserialize(BinaryReader reader, Int32 version) {
            // The readers append, so the lists are emptied first to keep a reload from doubling
            // them.
            DefaultGradientColors.Clear();
            DefaultSolidColors.Clear();
            DefaultTwoSolidColors.Clear();
            GameLinks.Clear();

            // A foreign or truncated stream fails here before any field is overwritten except the
            // cleared lists.
            var header = reader.ReadInt32();
            if (header != HEADER) {
                throw (new FormatException("Preset.Deserialize"));
            }
            var v = reader.ReadInt32();
            _loadVersion = v;
            // From version 20 on, the basic block comes first and the device blocks follow. For
            // example, a version-33 file reads basic, keyboard, mouse, dram, mousepad, headset,
            // microphone, then composite.
            if (v >= 20) {
                DeserializeBasic(reader, v);
                // Versions 36 and later carry no Dram block, matching Serialize, which never
                // writes one. A version-37 file goes from Microphone straight to Composite.
                if (v > 35) {
                    this.Keyboard.Deserialize(reader, v);
                    this.Mouse.Deserialize(reader, v);
                    this.Mousepad.Deserialize(reader, v);
                    this.Headset.Deserialize(reader, v);
                    this.Microphone.Deserialize(reader, v);
                }
                else {
                    this.Keyboard.Deserialize(reader, v);
                    this.Mouse.Deserialize(reader, v);
                    this.Dram.Deserialize(reader, v);
                    this.Mousepad.Deserialize(reader, v);
                    this.Headset.Deserialize(reader, v);
                    this.Microphone.Deserialize(reader, v);
                }
                // Composite data exists only in versions 32 and later; older files keep the
                // Composite defaults from the constructor.
                if (v > 31) {
                    this.Composite.Deserialize(reader, v);
                }
            }
            else {
                // Layout before version 20: identity fields, then devices including Dram, then the
                // color lists and game links, with the same add-slot restoration as
                // DeserializeBasic.
                Timestamp = reader.ReadInt64();
                Name = reader.ReadString();
                ID = new Guid(reader.ReadBytes(16));
                this.Keyboard.Deserialize(reader, v);
                this.Mouse.Deserialize(reader, v);
                this.Dram.Deserialize(reader, v);
                Mousepad.Deserialize(reader, v);
                this.Headset.Deserialize(reader, v);
                this.Microphone.Deserialize(reader, v);
                Utils.DeserializePersistObjects<ColorItem>(DefaultGradientColors, reader, v);
                Utils.DeserializePersistObjects<ColorItem>(DefaultSolidColors, reader, v);
                Utils.DeserializePersistObjects<ColorItem>(DefaultTwoSolidColors, reader, v);
                Utils.DeserializePersistObjects<GameLink>(GameLinks, reader, v);
                if (DefaultSolidColors.Count < 20) {
                    var item = DefaultSolidColors.FirstOrDefault(o => o.IsAdd);
                    if (item == null) {
                        DefaultSolidColors.Add(new ColorItem() { IsAdd = true });
                    }
                }

                if (DefaultGradientColors.Count < 20) {
                    var item = DefaultGradientColors.FirstOrDefault(o => o.IsAdd);
                    if (item == null) {
                        DefaultGradientColors.Add(new ColorItem() { IsAdd = true });
                    }
                }

                if (DefaultTwoSolidColors.Count < 20) {
                    var item = DefaultTwoSolidColors.FirstOrDefault(o => o.IsAdd);
                    if (item == null) {
                        DefaultTwoSolidColors.Add(new ColorItem() { IsAdd = true });
                    }
                }
            }

            // The icon setters ignore null and re-resolve each URI from the files under the
            // current ID.
            if (version != INPRO_VERSION) {
                MasterIcon = null;
                ListIcon = null;
                SmallIcon = null;
                LargeIcon = null;
            }
        }

        /// <summary>
        /// Writes the full current-version form: basic block, then the device sub-presets.
        /// </summary>
        public void Save(BinaryWriter writer) {
            Serialize(writer);
        }

        /// <summary>
        /// Writes HEADER and VERSION followed by the basic fields. ToBasicBuffer and Serialize both
        /// start with this block, so LoadBasicBuffer and Deserialize can read either.
        /// </summary>
        public void SerializeBasic(BinaryWriter writer) {
            writer.Write(Preset.HEADER);
            writer.Write(Preset.VERSION);
            // BinaryWriter cannot write a null string, so a missing name is stored as empty and
            // also kept that way on the object.
            if (Name == null) {
                Name = String.Empty;
            }
            writer.Write(Timestamp);
            writer.Write(Name);
            writer.Write(ID.ToByteArray());
            // One list is reused for the three color collections and holds only real colors,
            // because add placeholders are rebuilt on load.
            var list = new List<ColorItem>();
            foreach (var item in DefaultGradientColors) {
                if (!item.IsAdd) {
                    list.Add(item);
                }
            }
            Utils.SerializePersistObjects<ColorItem>(list, writer);
            list.Clear();
            foreach (var item in DefaultSolidColors) {
                if (!item.IsAdd) {
                    list.Add(item);
                }
            }
            Utils.SerializePersistObjects<ColorItem>(list, writer);
            list.Clear();
            foreach (var item in DefaultTwoSolidColors) {
                if (!item.IsAdd) {
                    list.Add(item);
                }
            }
            Utils.SerializePersistObjects<ColorItem>(list, writer);
            Utils.SerializePersistObjects<GameLink>(GameLinks, writer);
        }

        /// <summary>
        /// The device order must match the v&gt;35 branch of Deserialize; Dram is not written.
        /// </summary>
        public void Serialize(BinaryWriter writer) {
            SerializeBasic(writer);
            this.Keyboard.Serialize(writer);
            this.Mouse.Serialize(writer);
            this.Mousepad.Serialize(writer);
            this.Headset.Serialize(writer);
            this.Microphone.Serialize(writer);
            this.Composite.Serialize(writer);


        }

        /// <summary>
        /// Produces only the header and basic block, with no device data, for use with
        /// LoadBasicBuffer. Disposing the writer before ToArray makes sure all bytes have been
        /// flushed into the stream.
        /// </summary>
        public byte[] ToBasicBuffer() {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(ms)) {
                    SerializeBasic(writer);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Replaces only the basic fields from a ToBasicBuffer result and leaves device settings
        /// and icons untouched. It throws FormatException when the header does not match.
        /// </summary>
        public void LoadBasicBuffer(byte[] buffer) {
            DefaultGradientColors.Clear();
            DefaultSolidColors.Clear();
            DefaultTwoSolidColors.Clear();
            GameLinks.Clear();
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(ms)) {
                    var header = reader.ReadInt32();
                    if (header != HEADER) {
                        throw (new FormatException("Preset.LoadBasicBuffer"));
                    }
                    var v = reader.ReadInt32();

                    DeserializeBasic(reader, v);
                }
            }
        }

        /// <summary>
        /// Writes every preset whose Updated flag is set, and then the base preset, which is not
        /// part of Presets. Any exception, including one from an unloaded list, is swallowed, so
        /// the call never fails toward its caller.
        /// </summary>
        public static void SaveAllUpdatedPresets() {
            try {
                lock (_presets) {
                    foreach (var preset in _presets) {
                        preset.SaveUpdatedInfo();
                    }
                }
                // The base preset is checked separately because it lives outside _presets.
                if (BasePreset.Updated) {
                    BasePreset.SaveUpdatedInfo();
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Checks the flag and saves under the same instance lock as Save, so a concurrent setter
        /// cannot slip in between.
        /// </summary>
        void SaveUpdatedInfo() {
            lock (this) {
                if (Updated) {
                    Save();
                }

            }
        }

        /// <summary>
        /// Returns the same bytes that Save writes into the .hxp file. It is taken under the
        /// instance lock so a parallel save or flag change is serialized with it.
        /// </summary>
        public byte[] ToBytes() {
            byte[] data = null;
            lock (this) {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) {
                    using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream)) {
                        Save(writer);
                    }
                    stream.Flush();
                    data = stream.ToArray();
                }
            }

            return data;
        }

        /// <summary>
        /// Read and written under the instance lock. The setter then calls Update outside the lock.
        /// </summary>
        public bool Updated {
            get {
                var result = false;
                lock (this) {
                    result = _updated;
                }

                return result;
            }
            set {
                lock (this) {
                    _updated = value;
                }
                Update();
            }
        }

        /// <summary>
        /// Looks at the base preset first and then Presets. It returns null when neither holds the
        /// ID and needs LoadPresets to have run.
        /// </summary>
        public static Preset FindPresetByID(Guid id) {
            if (Preset.BasePreset.ID.Equals(id)) {
                return Preset.BasePreset;
            }

            return Preset.Presets.FirstOrDefault(o => o.ID == id);
        }

        /// <summary>
        /// Rebuilds the whole in-memory state from disk: user presets, the base preset and the
        /// current selection. Setting CurrentPreset at the end raises CurrentPresetChanged and
        /// applies the preset to all devices.
        /// </summary>
        public static void LoadPresets() {
            _presets = new ObservableCollection<Preset>() { };
            var all = new List<Preset>();

            var dirs = System.IO.Path.Combine(Utils.LocalFolder, "Presets");
            var basefile = System.IO.Path.Combine(Utils.LocalFolder, "Master.hxp");
            var dir = new System.IO.DirectoryInfo(dirs);
            // Creates the Presets folder on the first run so the file scan below has something to
            // enumerate.
            if (!dir.Exists) {
                dir.Create();
            }
            // Each file loads into its own new Preset. A failure affects only that file, and the
            // scan goes on.
            foreach (var file in dir.GetFiles("*.hxp")) {
                var preset = new Preset();
                try {
                    using (var s = file.OpenRead()) {
                        using (BinaryReader reader = new BinaryReader(s)) {
                            preset.Load(reader);
                        }
                    }
                    all.Add(preset);

                }
                catch (Exception ex) {
                    var data = Convert.ToBase64String(File.ReadAllBytes(file.FullName));
                    var dispData = new Dictionary<String, object>();
                    // The report carries the version read before the failure, or 0 when the header
                    // itself was wrong.
                    dispData["version"] = preset._loadVersion;
                    Analytics.AnalyticsCenter.ReportException("Preset Data is corrupted", ex, dispData);
                    try {
                        // A corrupted file is removed so it is not reported again on every start;
                        // a failing delete is ignored.
                        file.Delete();
                    }
                    catch (Exception) {

                    }
                }
            }

            // Orders the list by Timestamp, oldest first, so the user's presets appear in creation
            // order.
            all.Sort((o1, o2) => {
                if (o1.Timestamp <= o2.Timestamp) {
                    return -1;
                }
                return 1;
            });

            foreach (var item in all) {
                _presets.Add(item);
            }


            // Two named presets are seeded only when no file loaded and the settings report a
            // first use; each is saved at once so it exists on disk.
            if (_presets.Count == 0) {
                if (Settings.Instance.FirstUse) {
                    var preset = new Preset() {
                        Name = "Preset 1"
                    };
                    preset.Save();
                    _presets.Add(preset);
                    preset = new Preset() {
                        Name = "Preset 2"
                    };
                    preset.Save();
                    _presets.Add(preset);
                }
            }

            //check master preset
            if (System.IO.File.Exists(basefile)) {
                // The base preset loads from Master.hxp in the local folder. When that fails, the
                // failure is reported and the file is left in place, unlike corrupted user
                // presets.
                var preset = new Preset();
                try {
                    using (var stream = new FileStream(basefile, FileMode.Open, FileAccess.Read)) {
                        using (BinaryReader reader = new BinaryReader(stream)) {
                            preset.Load(reader);
                        }
                    }
                    // Assigns the field directly, so IsMaster has to be set here as well.
                    _basePreset = preset;
                    _basePreset.IsMaster = true;

                }
                catch (Exception ex) {
                    var dispData = new Dictionary<String, object>();
                    dispData["version"] = preset._loadVersion;
                    Analytics.AnalyticsCenter.ReportException("Preset Data is corrupted", ex, dispData);
                }
            }

            // Without a readable master file a default base preset is made. IsMaster is set in the
            // initializer, so Save writes it to Master.hxp.
            if (_basePreset == null) {
                _basePreset = new Preset() {
                    Name = "Base Settings",
                    IsMaster = true
                };
                _basePreset.Save();
            }


            // Picks the preset stored in settings, or the base preset when that ID is no longer
            // among the user presets.
            var selectedPreset = Presets.FirstOrDefault(o => o.ID == Settings.Instance.SelectedPreset);
            if (selectedPreset == null) {
                Preset.CurrentPreset = Preset.BasePreset;
            }
            else {
                Preset.CurrentPreset = selectedPreset;
            }
        }

        /// <summary>
        /// Writes a self-contained package: HEADER_ALL, the length and bytes of the full preset,
        /// four icon blocks, a zero terminator, then the game-link section. Import reads exactly
        /// this layout.
        /// </summary>
        public void Export(Stream stream) {
            byte[] data = null;
            var dir = System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons");
            using (MemoryStream ms = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(ms)) {
                    Save(writer);
                }
                ms.Flush();
                data = ms.ToArray();
            }

            // Disposing this writer closes the caller's stream, so the stream cannot be used after
            // Export returns.
            using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(HEADER_ALL);
                writer.Write(data.Length);
                writer.Write(data);
                data = null;

                var file = System.IO.Path.Combine(dir, ID.ToString() + "_320x160.jpg");

                if (System.IO.File.Exists(file)) {
                    data = System.IO.File.ReadAllBytes(file);
                }
                else {
                    data = new byte[0];
                }
                // Each icon block is [size][tag][length][bytes], where size counts the tag and
                // length Int32s (8 bytes) plus the image. A missing file writes 8, the tag and 0.
                writer.Write(8 + data.Length);
                writer.Write(HEADER_LARGE_ICON);
                writer.Write(data.Length);
                writer.Write(data);
                data = null;

                file = System.IO.Path.Combine(dir, ID.ToString() + "_288x64.jpg");
                if (System.IO.File.Exists(file)) {
                    data = System.IO.File.ReadAllBytes(file);
                }
                else {
                    data = new byte[0];
                }
                writer.Write(8 + data.Length);
                writer.Write(HEADER_MASTER_ICON);
                writer.Write(data.Length);
                writer.Write(data);
                data = null;

                file = System.IO.Path.Combine(dir, ID.ToString() + "_128x64.jpg");
                if (System.IO.File.Exists(file)) {
                    data = System.IO.File.ReadAllBytes(file);
                }
                else {
                    data = new byte[0];
                }

                writer.Write(8 + data.Length);
                writer.Write(HEADER_LIST_ICON);
                writer.Write(data.Length);
                writer.Write(data);
                data = null;

                file = System.IO.Path.Combine(dir, ID.ToString() + "_64x64.jpg");
                if (System.IO.File.Exists(file)) {
                    data = System.IO.File.ReadAllBytes(file);
                }
                else {
                    data = new byte[0];
                }

                writer.Write(8 + data.Length);
                writer.Write(HEADER_SMALL_ICON);
                writer.Write(data.Length);
                writer.Write(data);



                // The zero size ends the icon-block loop in Import; the game-link section follows
                // right after it.
                writer.Write(0);
                writer.Write(HEADER_GAME_LINKS);
                writer.Write(GameLinks.Count);
                dir = System.IO.Path.Combine(Utils.LocalFolder, "GameLinks");
                foreach (var item in GameLinks) {
                    file = System.IO.Path.Combine(dir, item.ID.ToString());
                    // Each link is written as its 16-byte GUID, then the length and bytes of
                    // GameLinks/{ID}, or just 0 when that file is missing.
                    writer.Write(item.ID.ToByteArray());
                    if (System.IO.File.Exists(file)) {
                        data = System.IO.File.ReadAllBytes(file);
                        writer.Write(data.Length);
                        writer.Write(data);
                    }
                    else {
                        writer.Write(0);
                    }
                }
            }
        }

        /// <summary>
        /// Tags for the icon blocks and the game-link section. Import maps each icon tag back to
        /// one file-name size.
        /// </summary>
        const Int32 HEADER_LARGE_ICON = 0x12345670;
        const Int32 HEADER_SMALL_ICON = 0x12345671;
        const Int32 HEADER_MASTER_ICON = 0x12345672;
        const Int32 HEADER_LIST_ICON = 0x12345673;
        const Int32 HEADER_GAME_LINKS = 0x23456780;
        /// <summary>
        /// Reads an Export package into a new Preset, writes its icons and game-link files to disk,
        /// and returns it without adding it to Presets or saving it. It throws FormatException on a
        /// bad envelope or block size, and closes the given stream.
        /// </summary>
        public static Preset Import(Stream stream) {
            byte[] data = null;
            var dir = System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons");
            if (!System.IO.Directory.Exists(dir)) {
                System.IO.Directory.CreateDirectory(dir);
            }
            Preset preset = null;
            var header = 0;
            var size = 0;
            var real_size = 0;
            using (BinaryReader reader = new BinaryReader(stream)) {
                header = reader.ReadInt32();
                if (header != HEADER_ALL) {
                    throw (new FormatException());
                }
                size = reader.ReadInt32();
                data = reader.ReadBytes(size);
                using (MemoryStream ms = new MemoryStream(data)) {
                    using (BinaryReader br = new BinaryReader(ms)) {
                        preset = new ValriRex.Model.Preset();
                        preset.Load(br);
                        // A new ID and timestamp keep the import from colliding with an existing
                        // preset. The icon files below are written under this new ID.
                        preset.ID = Guid.NewGuid();
                        preset.Timestamp = DateTime.Now.Ticks;
                    }
                }

                //remove overlap links
                var overlaps = new List<GameLink>();
                // Drops each imported link whose executable matches, ignoring case, a link in any
                // loaded preset, so one executable does not end up linked to two presets.
                foreach (var item in preset.GameLinks) {
                    foreach (var p in Preset.Presets) {
                        foreach (var link in p.GameLinks) {
                            if (String.Equals(item.Executable, link.Executable, StringComparison.CurrentCultureIgnoreCase)) {
                                overlaps.Add(item);
                                break;
                            }
                        }
                    }
                }

                foreach (var item in overlaps) {
                    preset.GameLinks.Remove(item);
                }
                // Reads icon blocks until a size of 0. The first block read fixes how many bytes
                // follow, so a wrong size desynchronizes everything after it.
                while (true) {
                    size = reader.ReadInt32();
                    if (size == 0) {
                        break;
                    }

                    header = reader.ReadInt32();
                    real_size = reader.ReadInt32();
                    // Size must be exactly the image length plus the 8 bytes of tag and length.
                    // For example, a 5000-byte icon block must declare 5008.
                    if (size != (real_size + 8)) {
                        throw (new FormatException());
                    }
                    var file = String.Empty;
                    switch (header) {
                        case HEADER_LARGE_ICON:
                            file = System.IO.Path.Combine(dir, preset.ID.ToString() + "_320x160.jpg");
                            break;
                        case HEADER_LIST_ICON:
                            file = System.IO.Path.Combine(dir, preset.ID.ToString() + "_128x64.jpg");
                            break;
                        case HEADER_MASTER_ICON:
                            file = System.IO.Path.Combine(dir, preset.ID.ToString() + "_288x64.jpg");
                            break;
                        case HEADER_SMALL_ICON:
                            file = System.IO.Path.Combine(dir, preset.ID.ToString() + "_64x64.jpg");
                            break;
                    }

                    // Zero-length blocks write no file, so that icon falls back to its bundled
                    // default image.
                    if (real_size > 0) {
                        data = reader.ReadBytes(real_size);
                        File.WriteAllBytes(file, data);
                    }
                }

                dir = System.IO.Path.Combine(Utils.LocalFolder, "GameLinks");
                if (!System.IO.Directory.Exists(dir)) {
                    System.IO.Directory.CreateDirectory(dir);
                }
                // The section header is read as UInt32 and compared against the tag's bit pattern.
                if (reader.ReadUInt32() != (UInt32)HEADER_GAME_LINKS) {
                    throw new Exception();
                }
                var cnt = reader.ReadInt32();
                // Link data files keep the link's own ID, which Import does not change, so they
                // overwrite any file with the same link ID.
                for (var i = 0; i < cnt; ++i) {
                    var id = new Guid(reader.ReadBytes(16));
                    real_size = reader.ReadInt32();

                    var file = System.IO.Path.Combine(dir, id.ToString());
                    if (real_size > 0) {
                        File.WriteAllBytes(file, reader.ReadBytes(real_size));
                    }
                }
            }

            // Load resolved the icons under the ID from the file. These assignments re-resolve
            // them under the new ID, now that the imported files exist.
            preset.LargeIcon = null;
            preset.ListIcon = null;
            preset.MasterIcon = null;
            preset.SmallIcon = null;
            return preset;
        }


        /// <summary>
        /// Backing field for Updated, guarded by the instance lock.
        /// </summary>
        private Boolean _updated;
        /// <summary>
        /// Writes the preset to Presets/{ID}.hxp, or to Master.hxp when IsMaster is set. Any I/O or
        /// serialization error is swallowed, so a failed save leaves no trace except a missing or
        /// old file.
        /// </summary>
        public void Save() {
            lock (this) {

                var dir = System.IO.Path.Combine(Utils.LocalFolder, "Presets");
                if (!System.IO.Directory.Exists(dir)) {
                    System.IO.Directory.CreateDirectory(dir);
                }
                var file = System.IO.Path.Combine(dir, ID.ToString() + ".hxp");
                if (IsMaster) {
                    file = System.IO.Path.Combine(Utils.LocalFolder, "Master.hxp");
                }

                try {
                    // The old file is deleted before the write. The data is fully serialized in
                    // memory first, so a serialization error never leaves a half-written file.
                    if (System.IO.File.Exists(file)) {
                        System.IO.File.Delete(file);

                    }

                    byte[] data = null;
                    using (MemoryStream stream = new MemoryStream()) {
                        using (BinaryWriter writer = new BinaryWriter(stream)) {
                            Save(writer);
                        }
                        stream.Flush();
                        data = stream.ToArray();
                    }
                    System.IO.File.WriteAllBytes(file, data);
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Reads Snapshots/{id}.hxp and returns null when the file is absent or cannot be read.
        /// </summary>
        public static Preset LoadSnapshot(Guid id) {
            var file = System.IO.Path.Combine(System.IO.Path.Combine(Utils.LocalFolder, "Snapshots"), id.ToString() + ".hxp");
            Preset preset = null;
            try {
                if (System.IO.File.Exists(file)) {
                    using (var stream = File.OpenRead(file)) {
                        using (BinaryReader reader = new BinaryReader(stream)) {
                            preset = new Preset();
                            preset.Load(reader);
                        }

                    }
                }

                return preset;
            }
            catch (Exception) {
            }

            return null;
        }

        /// <summary>
        /// Writes the full serialized preset to Snapshots/{ID}.hxp. It returns silently when either
        /// path check below fails, and swallows write errors.
        /// </summary>
        public void SaveSnapshot() {
            var id = ID.ToString();
            var localFolder = Utils.LocalFolder;

            // Guid.ToString gives the hyphenated 8-4-4-4-12 hex form, which this pattern accepts.
            if (!System.Text.RegularExpressions.Regex.IsMatch(id, @"^[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                return;
            }

            // The snapshot is written only when the local folder path contains "LocalState", in
            // any case.
            if (!System.Text.RegularExpressions.Regex.IsMatch(localFolder, @"LocalState", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                return;
            }

            var dir = System.IO.Path.Combine(localFolder, "Snapshots");
            if (!System.IO.Directory.Exists(dir)) {
                System.IO.Directory.CreateDirectory(dir);
            }
            var file = System.IO.Path.Combine(dir, id + ".hxp");

            try {
                if (System.IO.File.Exists(file)) {
                    System.IO.File.Delete(file);

                }

                byte[] data = null;
                using (MemoryStream stream = new MemoryStream()) {
                    using (BinaryWriter writer = new BinaryWriter(stream)) {
                        Save(writer);
                    }
                    stream.Flush();
                    data = stream.ToArray();
                }
                System.IO.File.WriteAllBytes(file, data);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Detaches the preset from all of its files (icons and the Presets .hxp) and gives it a
        /// new ID. Device and color settings stay as they are, and any error stops the sequence
        /// silently.
        /// </summary>
        public void ForceReset() {
            try {
                GameLinks.Clear();

                var dir = System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons");
                var file = System.IO.Path.Combine(dir, ID.ToString() + "_128x64.jpg");
                if (System.IO.File.Exists(file)) {
                    System.IO.File.Delete(file);
                }

                file = System.IO.Path.Combine(dir, ID.ToString() + "_320x160.jpg");
                if (System.IO.File.Exists(file)) {
                    System.IO.File.Delete(file);
                }
                file = System.IO.Path.Combine(dir, ID.ToString() + "_288x64.jpg");
                if (System.IO.File.Exists(file)) {
                    System.IO.File.Delete(file);
                }
                file = System.IO.Path.Combine(dir, ID.ToString() + "_64x64.jpg");
                if (System.IO.File.Exists(file)) {
                    System.IO.File.Delete(file);
                }
                file = System.IO.Path.Combine(System.IO.Path.Combine(Utils.LocalFolder, "Presets"), ID.ToString() + ".hxp");
                if (System.IO.File.Exists(file)) {
                    System.IO.File.Delete(file);
                }

                // Later saves and icon lookups use this new ID, so the deleted files are not
                // recreated under the old name.
                ID = Guid.NewGuid();

                // Flags the preset so SaveAllUpdatedPresets writes it under the new ID.
                Updated = true;

            }
            catch (Exception) {
            }
        }

        public String Name {
            get; set;
        }

        Uri _masterIcon;
        /// <summary>
        /// The setter discards the assigned value. It points at the 288x64 icon file for the
        /// current ID when that file exists, or else at the bundled base image. The getter returns
        /// the URI resolved at the last assignment, so it goes stale when files change until it is
        /// set again.
        /// </summary>
        public Uri MasterIcon {
            get { return _masterIcon; }
            set {

                var file = System.IO.Path.Combine(System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons"), ID.ToString() + "_288x64.jpg");
                if (System.IO.File.Exists(file)) {
                    var path = @"file:///" + file.Replace("\\", "/");
                    value = new Uri(path);
                }
                else {
                    value = new Uri("ms-appx:///Assets/Images/BasePreset.jpg");
                }

                _masterIcon = value;

            }
        }

        Uri _largeIcon;
        /// <summary>
        /// Same rule as MasterIcon, using the 320x160 file and a different bundled default.
        /// </summary>
        public Uri LargeIcon {
            get { return _largeIcon; }
            set {

                var file = System.IO.Path.Combine(System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons"), ID.ToString() + "_320x160.jpg");
                if (System.IO.File.Exists(file)) {
                    var path = @"file:///" + file.Replace("\\", "/");
                    value = new Uri(path);
                }
                else {
                    value = new Uri("ms-appx:///Assets/Images/MainPreset.jpg");
                }

                _largeIcon = value;
            }
        }

        public Uri SyncIcon {
            get; set;
        }
        Uri _listIcon;
        /// <summary>
        /// Same rule as MasterIcon, using the 128x64 file and its own default image.
        /// </summary>
        public Uri ListIcon {
            get { return _listIcon; }
            set {
                var file = System.IO.Path.Combine(System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons"), ID.ToString() + "_128x64.jpg");
                if (System.IO.File.Exists(file)) {
                    var path = @"file:///" + file.Replace("\\", "/");
                    value = new Uri(path);
                }
                else {
                    value = new Uri("ms-appx:///Assets/Images/NormalPreset.jpg");
                }
                _listIcon = value;
            }
        }


        Uri _smallIcon;
        /// <summary>
        /// Same rule as MasterIcon, using the 64x64 file and its own default image.
        /// </summary>
        public Uri SmallIcon {
            get { return _smallIcon; }
            set {
                var file = System.IO.Path.Combine(System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons"), ID.ToString() + "_64x64.jpg");
                if (System.IO.File.Exists(file)) {
                    var path = @"file:///" + file.Replace("\\", "/");
                    value = new Uri(path);
                }
                else {
                    value = new Uri("ms-appx:///Assets/Images/DefaultPreset.jpg");
                }
                _smallIcon = value;
            }
        }

        /// <summary>
        /// Resizes the source image into four temporary .tmp.jpg files: 128x64, 288x64, 320x160 and
        /// 64x64, in that order. It stops at the first size that fails and returns false, which can
        /// leave earlier temporaries behind. The live icons change only when UpdateChangedIcons
        /// runs.
        /// </summary>
        public async Task<Boolean> GenerateIcons(IRandomAccessStream stream) {
            var dir = System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons");
            if (!System.IO.Directory.Exists(dir)) {
                System.IO.Directory.CreateDirectory(dir);
            }
            var path = System.IO.Path.Combine(dir, ID.ToString() + "_128x64.tmp.jpg");
            if (await Utils.ResizeImageToPath(stream, 128, 64, path)) {
                path = System.IO.Path.Combine(dir, ID.ToString() + "_288x64.tmp.jpg");
                if (await Utils.ResizeImageToPath(stream, 288, 64, path)) {

                    path = System.IO.Path.Combine(dir, ID.ToString() + "_320x160.tmp.jpg");
                    if (await Utils.ResizeImageToPath(stream, 320, 160, path)) {

                        path = System.IO.Path.Combine(dir, ID.ToString() + "_64x64.tmp.jpg");
                        if (await Utils.ResizeImageToPath(stream, 64, 64, path)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Promotes the four temporary icons from GenerateIcons to the live names, then refreshes
        /// the icon URIs. Each .tmp.jpg must exist, or File.Move throws and the remaining sizes are
        /// not moved.
        /// </summary>
        public void UpdateChangedIcons() {
            var dir = System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons");
            if (!System.IO.Directory.Exists(dir)) {
                System.IO.Directory.CreateDirectory(dir);
            }

            var oldPath = System.IO.Path.Combine(dir, ID.ToString() + "_128x64.tmp.jpg");
            var path = System.IO.Path.Combine(dir, ID.ToString() + "_128x64.jpg");
            // File.Move fails when the target exists, so the current icon is deleted first.
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
            System.IO.File.Move(oldPath, path);


            oldPath = System.IO.Path.Combine(dir, ID.ToString() + "_288x64.tmp.jpg");
            path = System.IO.Path.Combine(dir, ID.ToString() + "_288x64.jpg");
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
            System.IO.File.Move(oldPath, path);

            oldPath = System.IO.Path.Combine(dir, ID.ToString() + "_320x160.tmp.jpg");
            path = System.IO.Path.Combine(dir, ID.ToString() + "_320x160.jpg");
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
            System.IO.File.Move(oldPath, path);

            oldPath = System.IO.Path.Combine(dir, ID.ToString() + "_64x64.tmp.jpg");
            path = System.IO.Path.Combine(dir, ID.ToString() + "_64x64.jpg");
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
            System.IO.File.Move(oldPath, path);

            // Re-resolving the icons makes the URIs point at the newly moved files.
            SmallIcon = null;
            MasterIcon = null;
            LargeIcon = null;
            ListIcon = null;
        }

        /// <summary>
        /// Write-only, and the assigned value is ignored. It points the large icon at the temporary
        /// 320x160 file, or at the default image, so a new image can be previewed before
        /// UpdateChangedIcons commits it.
        /// </summary>
        public Uri TempLargeIcon {

            set {
                Uri icon = null;
                var dir = System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons");
                var file = System.IO.Path.Combine(dir, ID.ToString() + "_320x160.tmp.jpg");
                if (System.IO.File.Exists(file)) {
                    var path = @"file:///" + file.Replace("\\", "/");
                    icon = new Uri(path);
                }
                else {
                    icon = new Uri("ms-appx:///Assets/Images/MainPreset.jpg");
                }
                _largeIcon = icon;
            }
        }

        /// <summary>
        /// Deletes the preset's .hxp file and its icon files from disk. The object, its membership
        /// in Presets and its game-link files are left as they are.
        /// </summary>
        public void Delete() {
            var dir = System.IO.Path.Combine(Utils.LocalFolder, "Presets");
            if (!System.IO.Directory.Exists(dir)) {
                System.IO.Directory.CreateDirectory(dir);
            }
            var path = System.IO.Path.Combine(dir, ID.ToString() + ".hxp");
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
            dir = System.IO.Path.Combine(Utils.LocalFolder, "PresetIcons");

            path = System.IO.Path.Combine(dir, ID.ToString() + "_128x64.jpg");
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
            path = System.IO.Path.Combine(dir, ID.ToString() + "_320x160.jpg");
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }

            path = System.IO.Path.Combine(dir, ID.ToString() + "_128x64.jpg");
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
            path = System.IO.Path.Combine(dir, ID.ToString() + "_288x64.jpg");
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }

            path = System.IO.Path.Combine(dir, ID.ToString() + "_64x64.jpg");
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }

        }

        void Update() {

        }
    }
}
