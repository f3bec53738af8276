/*
 * Keeps one shared list of six keyboard lighting effects. Reset builds the defaults, and a copy is
 * kept as a file in a Settings folder under the app's local folder. The first read of Instance
 * builds the defaults, then Load replaces them from the stored file if it exists, or writes the
 * defaults out if it does not. Any read failure, or a stored list whose size is not six, falls
 * back to Reset. Save rewrites the whole file from the current list.
 */
using ValriRex.Common;
using ValriRex.Effects.Keyboard;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Model
{
    public class MKW100Preset : IPersistObject
    {
        private const Int32 HEADER = 157502054;

        private static MKW100Preset _instance;

        public System.Guid ID { get; set; }

        public List<KeyboardEffect> Effects { get; private set; }

        /// <summary>
        /// Created lazily on first read; Load runs once before the instance is returned.
        /// </summary>
        public static MKW100Preset Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MKW100Preset();
                    _instance.Load();
                }

                return _instance;
            }
        }
        /// <summary>
        /// Builds the six defaults in a fixed order: wave, stacking, solid, breathing, cycle,
        /// paint. Indexes 3 and 4 below therefore refer to the breathing and cycle effects.
        /// </summary>
        public void Reset()
        {
            this.Effects.Clear();
            this.Effects.Add(new KeyboardWaveEffect(null));
            this.Effects.Add(new KeyboardStackingEffect(null));
            this.Effects.Add(new KeyboardSolidEffect(null));
            this.Effects.Add(new KeyboardBreathingEffect(null));
            this.Effects.Add(new KeyboardCycleEffect(null));
            this.Effects.Add(new KeyboardPaintEffect(null));

            this.Effects[3].Speed = 10000;
            this.Effects[3].MinInterval = 8000;
            this.Effects[3].MaxInterval = 15000;

            // Replaces the cycle effect's color stops with five hues at steps of 0.2, from red at
            // 0 to blue at 0.8.
            this.Effects[4].Color.ClearStops();
            this.Effects[4].Color.Add(new ColorStop()
            {
                Color = Color.FromRGB(255, 0, 0),
                Position = (float)0
            });
            this.Effects[4].Color.Add(new ColorStop()
            {
                Color = Color.FromRGB(255, 255, 0),
                Position = (float)0.2
            });
            this.Effects[4].Color.Add(new ColorStop()
            {
                Color = Color.FromRGB(0, 255, 0),
                Position = (float)0.4
            });
            this.Effects[4].Color.Add(new ColorStop()
            {
                Color = Color.FromRGB(0, 255, 255),
                Position = (float)0.6
            });

            this.Effects[4].Color.Add(new ColorStop()
            {
                Color = Color.FromRGB(0, 0, 255),
                Position = (float)0.8
            });
            this.Effects[4].Speed = 9000;
            this.Effects[4].MinInterval = 7000;
            this.Effects[4].DefaultInterval = 5000;
            this.Effects[4].MaxInterval = 12000;
           
        }
        public MKW100Preset()
        {
            ID = System.Guid.NewGuid();
            Effects = new List<KeyboardEffect>();

            Reset();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);

            writer.Write(ID.ToByteArray());

            Utils.SerializePersistObjects(Effects, writer);
        }

        /// <summary>
        /// Expects an Int32 count followed by that many effects, each built by
        /// KeyboardEffect.CreateEffect from the same reader. The list is cleared first, so a
        /// failure partway leaves only the effects read so far.
        /// </summary>
        public void Deserialize(BinaryReader reader, int version)
        {
            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("MKW100Preset.Deserialize");
            }

            ID = new System.Guid(reader.ReadBytes(16));

            var count = reader.ReadInt32();
            Effects.Clear();
            for (var i = 0; i < count; ++i)
            {
                Effects.Add(KeyboardEffect.CreateEffect(reader, version));
            }
        }

        private void Load()
        {
            try
            {
                // Defaults come first so the file-missing branch has something to write and a
                // failed read still ends with a full list.
                Reset();

                var path = System.IO.Path.Combine(Utils.LocalFolder, "Settings");
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                var filename = System.IO.Path.Combine(path, "mkw100.db");
                if (System.IO.File.Exists(filename))
                {
                    using (var stream = System.IO.File.OpenRead(filename))
                    {
                        using (var reader = new BinaryReader(stream))
                        {
                            // The stored file is always read as format version 37.
                            this.Deserialize(reader, 37);
                        }
                    }
                }
                else
                {
                    var buffer = this.ToBuffer();
                    System.IO.File.WriteAllBytes(filename, buffer);
                }
            }
            catch (Exception)
            {
                Reset();
            }

            // Keeps index-based access such as Effects[3] and Effects[4] valid by restoring
            // defaults when the file held a different number of effects.
            if ((this.Effects.Count != 6))
            {
                Reset();
            }
        }

        public void Save()
        {
            // Locks on the preset itself so concurrent Save calls do not interleave their delete
            // and write steps.
            lock (this)
            {
                var path = System.IO.Path.Combine(Utils.LocalFolder, "Settings");
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                var filename = System.IO.Path.Combine(path, "mkw100.db");

                try
                {
                    if (System.IO.File.Exists(filename))
                    {
                        System.IO.File.Delete(filename);
                    }

                    byte[] buffer = null;
                    using (var stream = new System.IO.MemoryStream())
                    {
                        using (var writer = new BinaryWriter(stream))
                        {
                            this.Serialize(writer);
                        }

                        stream.Flush();

                        buffer = stream.ToArray();
                    }

                    // Any exception while deleting or writing is caught and discarded, so callers
                    // get no sign of failure.
                    System.IO.File.WriteAllBytes(filename, buffer);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
