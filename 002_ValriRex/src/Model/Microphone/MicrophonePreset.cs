/*
 * Microphone preset holding lighting effects plus volume and mute settings, with binary
 * persistence. The constructor sets NoNeedWorkaround when a microphone device is found and then
 * calls Reset, which applies ResetAudio and then ResetLights. Deserialize follows Serialize field
 * by field and converts the older one-byte-per-volume layout into the float volumes used now.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Effects.Microphone;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Model.Microphone
{
    public class MicrophonePreset : IPersistObject
    {
        private const int HEADER = 842948731;

        public Guid ID { get; set; }

        public List<MicrophoneEffect> Effects { get; private set; }

        public bool UseBaseEffects { get; set; }
        public bool UseBaseAudio { get; set; }
        public bool NoNeedWorkaround { get; set; }

        public float MicrophoneVolume { get; set; }
        public bool SoundMuted { get; set; }
        public bool MicrophoneMuted { get; set; }
        public bool SidetoneMuted { get; set; }
        public float SoundVolume { get; set; }
        public float SidetoneVolume { get; set; }

        public MicrophonePreset()
        {
            Effects = new List<MicrophoneEffect>();
            ID = Guid.NewGuid();

            if (SelviTecCenter.Center.FindDevice<SelviTecMicrophoneDevice>() != null)
            {
                NoNeedWorkaround = true;
            }

            Reset();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);
            writer.Write(ID.ToByteArray()); //16 bytes = 4 + 4 + 4 + 4
            writer.Write(UseBaseAudio);
            writer.Write(UseBaseEffects);
            writer.Write(NoNeedWorkaround);
            writer.Write(SoundMuted);
            writer.Write(MicrophoneMuted);
            writer.Write(SidetoneMuted);
            writer.Write(MicrophoneVolume);
            writer.Write(SidetoneVolume);
            writer.Write(SoundVolume);
            Effects.SerializePersistObjects(writer);
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            // For versions below 10 nothing is read: the reader position, Effects and every other
            // value are left as they are.
            if (version < 10)
            {
                return;
            }

            Effects.Clear();

            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("MicrophonePreset.Deserialize");
            }
            if (version >= 15)
            {
                ID = new Guid(reader.ReadBytes(16));
            }

            UseBaseAudio = reader.ReadBoolean();
            UseBaseEffects = reader.ReadBoolean();
            if (version > 12)
            {
                NoNeedWorkaround = reader.ReadBoolean();
            }
            // Version 17 and later store three mute flags and three float volumes. Older data has
            // no mute flags, so those keep their current values.
            if (version > 16)
            {
                SoundMuted = reader.ReadBoolean();
                MicrophoneMuted = reader.ReadBoolean();
                SidetoneMuted = reader.ReadBoolean();
                MicrophoneVolume = reader.ReadSingle();
                SidetoneVolume = reader.ReadSingle();
                SoundVolume = reader.ReadSingle();
            }
            else
            {
                // Older data stores each volume as a byte percentage, so a stored 75 becomes
                // 0.75f. The reads follow the write order: microphone, sidetone, sound.
                MicrophoneVolume = reader.ReadByte() / 100f;
                SidetoneVolume = reader.ReadByte() / 100f;
                SoundVolume = reader.ReadByte() / 100f;
            }
            // Effect entries are read as an Int32 count followed by that many
            // MicrophoneEffect.CreateEffect results.
            int effects = reader.ReadInt32();
            for (int i = 0; i < effects; i++)
            {
                Effects.Add(MicrophoneEffect.CreateEffect(reader, version));
            }
        }

        public void ResetLights()
        {
            UseBaseEffects = false;
            Effects.Clear();
            Effects.Add(new MicrophoneWaveEffect(null));
        }

        /// <summary>
        /// The defaults set all three volumes to 0.5f, leave sound and microphone unmuted, and mute
        /// only the sidetone.
        /// </summary>
        public void ResetAudio()
        {
            UseBaseAudio = false;
            SoundMuted = false;
            MicrophoneMuted = false;
            SidetoneMuted = true;
            SoundVolume = 0.5f;
            MicrophoneVolume = 0.5f;
            SidetoneVolume = 0.5f;
        }

        /// <summary>
        /// Audio is reset before lights; the two parts change disjoint fields.
        /// </summary>
        public void Reset()
        {
            ResetAudio();
            ResetLights();
        }

    }
}
