/*
 * Holds one headset profile (lighting effects, key assignments and macros, audio switches and
 * levels, and equalizer presets) and moves it to and from a binary stream. The constructor creates
 * the four lists, gives the profile a new Guid, sets NoNeedWorkaround when a SelviTecHeadsetDevice
 * is found, and then calls Reset. Reset runs ResetAudio, ResetLights and ResetKeys. ResetAudio and
 * ResetSingleDeviceAudio ask SelviTecCenter.Center which models are present and fill Equalizers
 * from static factories, each of which builds fresh presets with ten bands. Serialize writes one
 * fixed layout. Deserialize reads older layouts by version, skipping or converting the fields they
 * lack.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Effects;
using ValriRex.Effects.Headset;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRex.Model.Headset
{
    /// <summary>
    /// Both Serialize and Deserialize treat the stream as purely positional, with nothing to name a
    /// field. Any change to the write order here must therefore be matched by the read order and
    /// version checks in Deserialize, or every later field is read from the wrong bytes.
    /// </summary>
    public class HeadsetPreset : IPersistObject
    {
        /// <summary>
        /// Written as the first Int32 of every serialized preset. Deserialize throws
        /// FormatException when the first Int32 it reads at the current position differs, so data
        /// that does not start with this value is rejected before any field is assigned.
        /// </summary>
        private const int HEADER = 0x2A406F7A;
        /// <summary>
        /// The constructor gives each instance a new Guid. It is written as its 16-byte array, and
        /// Deserialize replaces it only for version 15 and above. Older data therefore keeps the
        /// Guid made at construction.
        /// </summary>
        public Guid ID { get; set; }
        /// <summary>
        /// Created once in the constructor and never replaced within this class. ResetLights and
        /// Deserialize empty it in place, so a reference taken to this list stays the same list for
        /// the life of the object.
        /// </summary>
        public List<HeadsetEffect> Effects { get; private set; }
        /// <summary>
        /// Created once in the constructor. ResetKeys clears it in place. Deserialize hands it to
        /// Utils.DeserializePersistObjects only for version above 8.
        /// </summary>
        public List<KeyAssignment> Assignments { get; private set; }
        /// <summary>
        /// Same lifetime as Assignments: created in the constructor, cleared by ResetKeys, and read
        /// from the stream only for version above 8, right after Assignments.
        /// </summary>
        public List<Macro> Macros { get; private set; }
        /// <summary>
        /// Read for every version Deserialize accepts (7 and up), as the first field after the
        /// header and optional ID. ResetLights sets it to false.
        /// </summary>
        public bool UseBaseEffects { get; set; }
        /// <summary>
        /// The constructor sets this to true when SelviTecCenter finds a SelviTecHeadsetDevice;
        /// otherwise it stays false. None of the Reset methods touch it, and Deserialize overwrites
        /// it only for version above 12.
        /// </summary>
        public bool NoNeedWorkaround { get; set; }
        /// <summary>
        /// For versions 8 to 16 the stream holds the opposite flag, which Deserialize negates. From
        /// version 17 it is stored as is. Both reset methods set it to false.
        /// </summary>
        public bool SoundMuted { get; set; }
        /// <summary>
        /// Written as an Int32, and Deserialize casts the Int32 it reads back to the enum as it
        /// stands. Both reset methods set it to HeadsetDSPMode.None.
        /// </summary>
        public HeadsetDSPMode DSPMode { get; set; }
        /// <summary>
        /// Read for every version above 7, directly after the mute flags. Both reset methods set it
        /// to true.
        /// </summary>
        public bool EQAutoOptimize { get; set; }
        /// <summary>
        /// Both reset methods set this to true, while ResetAudio may still give SidetoneVolume 0.5.
        /// The flag and the level are kept separately and neither overrides the other here.
        /// </summary>
        public bool SidetoneMuted { get; set; }
        /// <summary>
        /// Read only for version above 16. Versions 8 to 16 have no such field, so it keeps
        /// whatever value the object held before Deserialize ran; for a freshly built preset that
        /// is false.
        /// </summary>
        public bool MicrophoneMuted { get; set; }
        /// <summary>
        /// Written as a four-byte float. Versions 8 to 16 stored a single byte that Deserialize
        /// divides by 100. Both reset methods set it to 0.5f.
        /// </summary>
        public float SoundVolume { get; set; }
        /// <summary>
        /// Same storage rules as SoundVolume: a float from version 17, a byte divided by 100 in
        /// versions 8 to 16, and 0.5f after a reset.
        /// </summary>
        public float MicrophoneVolume { get; set; }
        /// <summary>
        /// Reset to 0f. ResetAudio then raises it to 0.5f when a CloudAlphaWireless or
        /// CloudIIWirelessDTS headset is present. ResetSingleDeviceAudio leaves it at 0f for every
        /// model.
        /// </summary>
        public float SidetoneVolume { get; set; }
        /// <summary>
        /// Kept as an int but written as a single byte and read back with ReadByte. A value read
        /// from the stream is therefore always in 0 to 255. Both reset methods set it to 0.
        /// </summary>
        public int GameChatBalance { get; set; }
        /// <summary>
        /// Read only for version above 8, just before NoNeedWorkaround. ResetKeys sets it to false.
        /// </summary>
        public bool UseBaseKeyAssignments { get; set; }
        /// <summary>
        /// Unlike the other three lists it has a public setter, so outside code can put another
        /// list in its place. The methods here always act on whatever list the property holds when
        /// they run. Deserialize fills it only for version above 27.
        /// </summary>
        public List<EqualizerPreset> Equalizers { get; set; }

        public HeadsetPreset()
        {
            // The lists are created before Reset is called further down, because ResetAudio,
            // ResetLights and ResetKeys clear and refill them. Calling Reset above these lines
            // would dereference null lists.
            this.Effects = new List<HeadsetEffect>();
            this.Assignments = new List<KeyAssignment>();
            this.Macros = new List<Macro>();
            this.Equalizers = new List<EqualizerPreset>();

            // A new Guid for every instance. Serialize writes it, and Deserialize only replaces it
            // when the version is 15 or higher.
            this.ID = Guid.NewGuid();
            // Only the presence of some SelviTecHeadsetDevice is checked. The flag is set before
            // Reset, and Reset leaves it alone, so it survives the reset below.
            if (SelviTecCenter.Center.FindDevice<SelviTecHeadsetDevice>() != null)
            {
                this.NoNeedWorkaround = true;
            }
            // ResetAudio runs first inside Reset, and its device checks decide the initial
            // Equalizers and SidetoneVolume. The other two resets clear the lighting and key data.
            this.Reset();
        }

        /// <summary>
        /// Always writes the newest layout. It matches what Deserialize reads when it is given a
        /// version above 27: every later version check passes, and both the negated-flag branch and
        /// the byte-volume branch are skipped.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            // The header goes first, so Deserialize can reject the stream before reading anything
            // else.
            writer.Write(HEADER);
            // Guid.ToByteArray returns 16 bytes, which is the exact length Deserialize reads back
            // with ReadBytes(16) for version 15 and above.
            writer.Write(this.ID.ToByteArray());
            // BinaryWriter writes each bool as one byte. Deserialize reads these flags in exactly
            // this order: UseBaseEffects, SoundMuted, SidetoneMuted, MicrophoneMuted,
            // EQAutoOptimize.
            writer.Write(this.UseBaseEffects);
            writer.Write(this.SoundMuted);
            writer.Write(this.SidetoneMuted);
            writer.Write(this.MicrophoneMuted);
            writer.Write(this.EQAutoOptimize);
            // The enum is widened to int so that exactly four bytes are written, matching
            // ReadInt32 on the other side.
            writer.Write((int)this.DSPMode);

            // The three levels are written as floats, the form Deserialize reads only for version
            // above 16.
            writer.Write(this.SoundVolume);
            writer.Write(this.MicrophoneVolume);
            writer.Write(this.SidetoneVolume);
  
            // The cast keeps the field at one byte in the stream to match ReadByte. Only the low
            // eight bits of the int reach the stream.
            writer.Write((byte)this.GameChatBalance);
            // These two flags follow the balance byte. Deserialize reads them only for versions
            // above 8 and above 12 respectively.
            writer.Write(this.UseBaseKeyAssignments);
            writer.Write(this.NoNeedWorkaround);
            // The collections come last, in the order Effects, Assignments, Macros, Equalizers.
            // Deserialize reads Effects with ReadInt32 and HeadsetEffect.CreateEffect rather than
            // Utils.DeserializePersistObjects, so this write and that read must stay in step.
            Utils.SerializePersistObjects(this.Effects, writer);
            Utils.SerializePersistObjects(this.Assignments, writer);
            Utils.SerializePersistObjects(this.Macros, writer);
            // Written last. Deserialize reads it only for version above 27, so for older versions
            // it stops before this point.
            Utils.SerializePersistObjects(this.Equalizers, writer);
        }

        /// <summary>
        /// Fills this object in place from the layout the given version used. A field that version
        /// lacks keeps its prior value, which for a newly built preset is a Reset default. For
        /// example, version 10 reads the header, no ID, UseBaseEffects, two negated mute flags,
        /// EQAutoOptimize, DSPMode, three byte volumes, the balance byte, UseBaseKeyAssignments,
        /// then effects, assignments and macros. It reads no NoNeedWorkaround and no equalizers.
        /// </summary>
        public void Deserialize(BinaryReader reader, int version)
        {
            // Versions below 7 read nothing. The stream position stays where it was and no list is
            // cleared, so the object is left exactly as it was.
            if (version < 7)
                return;

            // These lists are cleared before the header check, so when a FormatException is thrown
            // Effects and Equalizers are already empty. Assignments and Macros are not cleared
            // here; they go as they are to Utils.DeserializePersistObjects below.
            this.Effects.Clear();
            // Because Equalizers is emptied here and only refilled for version above 27, older
            // data ends with no equalizer presets, even when the constructor had added device
            // defaults.
            this.Equalizers.Clear();

            // The marker is read before any field is assigned. On a mismatch the scalar properties
            // are unchanged and only the two lists above have been emptied.
            if (reader.ReadInt32() != HEADER)
                throw new FormatException("HeadsetPreset.Deserialize");

            // This is the one check that uses >= rather than >, so version 15 itself carries the
            // ID. Version 14 and below keep the Guid set by the constructor.
            if (version >= 15)
                this.ID = new Guid(reader.ReadBytes(16));

            // Read for every accepted version. At version 7 nothing else comes before the effect
            // count, so the whole audio block below is skipped.
            this.UseBaseEffects = reader.ReadBoolean();
            // Version 7 has no audio block at all. SoundMuted through GameChatBalance keep the
            // values they had before this call.
            if (version > 7)
            {
                // From version 17 the three mute flags are stored directly, in the same order
                // Serialize writes them.
                if (version > 16)
                {
                    this.SoundMuted = reader.ReadBoolean();
                    this.SidetoneMuted = reader.ReadBoolean();
                    this.MicrophoneMuted = reader.ReadBoolean();
                }
                else
                {
                    // Versions 8 to 16 stored these two flags with the opposite meaning, so a
                    // stored true becomes false. That layout has no MicrophoneMuted entry, and its
                    // prior value stands.
                    this.SoundMuted = !reader.ReadBoolean();
                    this.SidetoneMuted = !reader.ReadBoolean();
                }

                // Present in every layout above version 7, sitting between the mute flags and the
                // volumes in both the old and new forms.
                this.EQAutoOptimize = reader.ReadBoolean();
                // The stored Int32 becomes the enum value as it stands, matching the int cast in
                // Serialize.
                this.DSPMode = (HeadsetDSPMode)reader.ReadInt32();

                if (version > 16)
                {
                    // Version 17 and up store the levels as floats, so no scaling is applied.
                    this.SoundVolume = reader.ReadSingle();
                    this.MicrophoneVolume = reader.ReadSingle();
                    this.SidetoneVolume = reader.ReadSingle();
                }
                else
                {
                    // Older layouts used one byte per level, and dividing by 100 maps it onto the
                    // float scale. For example, 50 gives 0.5f and 100 gives 1.0f. Since a byte
                    // goes up to 255, the largest result is 2.55f.
                    this.SoundVolume = reader.ReadByte() / 100.0f;
                    this.MicrophoneVolume = reader.ReadByte() / 100.0f;
                    this.SidetoneVolume = reader.ReadByte() / 100.0f;
                }
                // One byte in both the old and new layouts, so the resulting int is in 0 to 255.
                this.GameChatBalance = reader.ReadByte();
            }

            // Versions 7 and 8 have no key-assignment flag, so the prior value stays.
            if (version > 8)
                this.UseBaseKeyAssignments = reader.ReadBoolean();

            // Versions 12 and below keep the value the constructor set from the device list when
            // this object was built.
            if (version > 12)
                this.NoNeedWorkaround = reader.ReadBoolean();

            // The effect count is read for every accepted version. Each element is built by
            // HeadsetEffect.CreateEffect, which also receives the version. A count of zero or less
            // adds no effects, because the loop condition fails at once.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                this.Effects.Add(HeadsetEffect.CreateEffect(reader, version));

            // Key assignments and macros exist in the stream only from version 9. Assignments
            // comes first, then Macros, the same order Serialize writes them.
            if (version > 8)
            {
                Utils.DeserializePersistObjects(this.Assignments, reader, version);
                Utils.DeserializePersistObjects(this.Macros, reader, version);
            }

            // Equalizer presets exist in the stream only from version 28. Below that the list
            // stays empty after the Clear at the top.
            if (version > 27)
            {
                Utils.DeserializePersistObjects(this.Equalizers, reader, version);
            }
        }

        /// <summary>
        /// Resets only the lighting part. Effects is emptied in place, so the list instance is
        /// kept, and no other field is changed.
        /// </summary>
        public void ResetLights()
        {
            this.UseBaseEffects = false;
            this.Effects.Clear();
        }

        /// <summary>
        /// Sets the audio fields to their defaults and rebuilds Equalizers from the presets of
        /// every supported model that is present. The checks below are separate ifs, not else-ifs,
        /// so with several supported headsets present each matching set is appended in turn; the
        /// presets are told apart by BelongTo. Presets added by the user are dropped, because the
        /// list is emptied first.
        /// </summary>
        public void ResetAudio()
        {
            this.SoundMuted = false;
            // Sidetone starts muted with level 0f. Two model checks below raise the level to 0.5f
            // but leave this flag as it is.
            this.SidetoneMuted = true;
            this.MicrophoneMuted = false;
            this.DSPMode = HeadsetDSPMode.None;
            this.EQAutoOptimize = true;
            // Sound and microphone levels both start at 0.5f, the midpoint of the 0 to 1 range
            // that the byte-to-float conversion in Deserialize produces from 0 to 100.
            this.SoundVolume = 0.5f;
            this.MicrophoneVolume = 0.5f;
            // This is the value kept when neither CloudAlphaWireless nor CloudIIWirelessDTS is
            // present.
            this.SidetoneVolume = 0.0f;
            this.GameChatBalance = 0;

            // Emptied before the device checks, so calling ResetAudio twice does not stack a
            // second copy of each model's presets.
            this.Equalizers.Clear();

            // This model both raises SidetoneVolume to 0.5f and adds seven presets tagged
            // Headset_CloudAlphaWireless.
            if (SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.Headset_CloudAlphaWireless))
            {
                this.SidetoneVolume = 0.5f;
                this.Equalizers.AddRange(GetDefaultCloudAlphaWirelessEqualizers());
            }

            // This check sets the same 0.5f level as the previous one, so when both models are
            // present the result does not depend on their order. It adds seven presets tagged
            // Headset_CloudIIWirelessDTS.
            if (SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.Headset_CloudIIWirelessDTS))
            {
                this.SidetoneVolume = 0.5f;
                this.Equalizers.AddRange(GetDefaultCloudIIWirelessDTSEqualizers());   
            }

            // Only the first device in Devices with model Headset_Ralphie is looked at; any
            // further Ralphie device is ignored.
            if (SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.Headset_Ralphie))
            {
                // The as cast yields null when the matched device is not an SelviTecHeadsetDevice,
                // and then nothing is added for Ralphie.
                var headset = SelviTecCenter.Center.Devices.First(dev => dev.Model == SelviTecDeviceModel.Headset_Ralphie) as SelviTecHeadsetDevice;
                if (headset != null)
                {
                    // Presets come from this branch only when the remote model is
                    // Remote_Headset_Cloud2CoreWirelessTread. They come from the
                    // Cloud2CoreWireless factory, so their BelongTo is Headset_Cloud2CoreWireless,
                    // not Headset_Ralphie.
                    var remoteModel = headset.RemoteDeviceModel;
                    if (remoteModel == SelviTecRemoteDeviceModel.Remote_Headset_Cloud2CoreWirelessTread)
                        this.Equalizers.AddRange(GetDefaultCloud2CoreWirelessEqualizers());
                }
            } 

            // Either model adds one set, because both use the Cloud2CoreWireless factory and the
            // two are joined by ||. If a Ralphie with the Tread remote is also present, a second
            // set with the same BelongTo is appended after the first.
            if (SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.Headset_Cloud2CoreWireless) ||
                SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread))
            {
                this.Equalizers.AddRange(GetDefaultCloud2CoreWirelessEqualizers());
            }

            // Adds seven presets tagged Headset_CloudStinger2Wireless and does not change the
            // sidetone level.
            if (SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.Headset_CloudStinger2Wireless))
            {
                this.Equalizers.AddRange(GetDefaultStinger2WirelessEqualizers());
            }

            // Adds seven presets tagged Headset_CloudMIXBuds. The sidetone level is left as it is.
            if (SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.Headset_CloudMIXBuds))
            {
                this.Equalizers.AddRange(GetDefaultCloudMIXBudsEqualizers());
            }

            // Adds six presets tagged Headset_Cloud3Wireless: the four bass and treble presets
            // plus Clarity and Optimizer.
            if (SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.Headset_Cloud3Wireless))
            {
                Equalizers.AddRange(GetDefaultCloud3WirelessEqualizers());
            }

            // Adds six presets tagged Headset_CloudIII. They carry the same names as the
            // Cloud3Wireless set, and only the Optimizer gains differ.
            if (SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.Headset_CloudIII))
            {
                Equalizers.AddRange(GetDefaultCloudIIIEqualizers());
            }
        }

        /// <summary>
        /// Resets the same scalar audio fields as ResetAudio but replaces only one model's presets,
        /// leaving the presets of other models in Equalizers. Unlike ResetAudio it never raises
        /// SidetoneVolume to 0.5f, including for CloudAlphaWireless and CloudIIWirelessDTS.
        /// </summary>
        public void ResetSingleDeviceAudio(SelviTecDeviceModel targetDeviceModel)
        {
            this.SoundMuted = false;
            this.SidetoneMuted = true;
            this.MicrophoneMuted = false;
            this.DSPMode = HeadsetDSPMode.None;
            this.EQAutoOptimize = true;
            this.SoundVolume = 0.5f;
            this.MicrophoneVolume = 0.5f;
            this.SidetoneVolume = 0.0f;
            this.GameChatBalance = 0;

            // The new presets are collected in a separate list first, so Equalizers is only
            // changed when there is something to put in place of the old entries.
            List<EqualizerPreset> newEqPresets = new List<EqualizerPreset>();
            if (targetDeviceModel == SelviTecDeviceModel.Headset_Ralphie)
            {
                // Enumerable.First throws InvalidOperationException when no device has model
                // Headset_Ralphie, so this branch needs such a device in Devices. Only the first
                // match is used.
                var headset = SelviTecCenter.Center.Devices.First(dev => dev.Model == SelviTecDeviceModel.Headset_Ralphie) as SelviTecHeadsetDevice;
                if (headset != null)    
                    newEqPresets.AddRange(GetDefaultEqualizersByDeviceModel(targetDeviceModel, headset.RemoteDeviceModel));
            }
            else
                newEqPresets.AddRange(GetDefaultEqualizersByDeviceModel(targetDeviceModel));

            // An empty result, from a model the switch does not list or a Ralphie without the
            // Tread remote, leaves Equalizers untouched. The scalar fields above have still been
            // reset.
            if (newEqPresets.Count > 0)
            {
                // Removal keys on the BelongTo of the first new preset, which works because every
                // factory tags all its presets with one model. RemoveAll drops each match,
                // built-in or not. For example, target Headset_Cloud2CoreWirelessTread returns
                // presets tagged Headset_Cloud2CoreWireless, so all presets with that tag are
                // removed.
                Equalizers.RemoveAll(eq => eq.BelongTo == newEqPresets[0].BelongTo);
                // The fresh presets go to the end of the list, so after this call the model's
                // presets no longer sit where the old ones were.
                Equalizers.AddRange(newEqPresets);
            }
        }

        /// <summary>
        /// Maps a model to its factory. Every call builds new preset and band objects, so the
        /// caller may change the result without affecting other lists. The second parameter is read
        /// only for Headset_Ralphie, and its default Unknown gives Ralphie an empty list.
        /// </summary>
        public static List<EqualizerPreset> GetDefaultEqualizersByDeviceModel(SelviTecDeviceModel deviceModel, SelviTecRemoteDeviceModel removeDeviceModel = SelviTecRemoteDeviceModel.Unknown)
        {
            switch (deviceModel)
            {
                case SelviTecDeviceModel.Headset_CloudAlphaWireless:
                    return GetDefaultCloudAlphaWirelessEqualizers();
                case SelviTecDeviceModel.Headset_CloudIIWirelessDTS:
                    return GetDefaultCloudIIWirelessDTSEqualizers();
                // Both Cloud2Core models share one factory, so both get presets tagged
                // Headset_Cloud2CoreWireless.
                case SelviTecDeviceModel.Headset_Cloud2CoreWireless:
                    return GetDefaultCloud2CoreWirelessEqualizers();
                case SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread:
                    return GetDefaultCloud2CoreWirelessEqualizers();
                // For Ralphie, only the Tread remote maps to a factory. Any other remote breaks
                // out of the switch and falls through to the empty list at the end.
                case SelviTecDeviceModel.Headset_Ralphie:
                    if (removeDeviceModel == SelviTecRemoteDeviceModel.Remote_Headset_Cloud2CoreWirelessTread)
                        return GetDefaultCloud2CoreWirelessEqualizers();
                    break;
                case SelviTecDeviceModel.Headset_CloudStinger2Wireless:
                    return GetDefaultStinger2WirelessEqualizers();
                case SelviTecDeviceModel.Headset_CloudMIXBuds:
                    return GetDefaultCloudMIXBudsEqualizers();
                case SelviTecDeviceModel.Headset_Cloud3Wireless:
                    return GetDefaultCloud3WirelessEqualizers();
                case SelviTecDeviceModel.Headset_CloudIII:
                    return GetDefaultCloudIIIEqualizers();
            }

            // Reached for any model without a case and for Ralphie with another remote. The result
            // is an empty list, never null, which is what the Count check in
            // ResetSingleDeviceAudio relies on.
            return new List<EqualizerPreset>();
        }


        /// <summary>
        /// Builds seven built-in presets tagged Headset_CloudAlphaWireless, each with ten bands,
        /// BandID 0 to 9, at frequencies 32 up to 16000 in the order added. The gain tables match
        /// those of the Stinger2Wireless, CloudMIXBuds and Cloud2CoreWireless factories; only
        /// BelongTo differs.
        /// </summary>
        public static List<EqualizerPreset> GetDefaultCloudAlphaWirelessEqualizers()
        {
            // A new list on every call, returned to the caller, who takes ownership of it and of
            // the presets inside.
            List<EqualizerPreset> newEqPresets = new List<EqualizerPreset>();
            // Bands is used straight after construction, so EqualizerPreset must supply a non-null
            // Bands list. Every preset built by these factories has IsBuiltInPreset set to true.
            var newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            // BelongTo is the value ResetSingleDeviceAudio matches on when it swaps out a model's
            // presets.
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudAlphaWireless;
            newEqPreset.Name = "Bass Boost";
            // Only bands 0 to 2 carry a gain: the 32 and 64 bands share one value, and 125 gets a
            // smaller one. Bands 3 to 9 stay at 0f.
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.1743361f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // newEqPreset is pointed at a new object for each preset, so the one already added to
            // the list is not changed by the lines that follow.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudAlphaWireless;
            newEqPreset.Name = "Bass Cut";
            // Bass Cut mirrors the shape of Bass Boost with negative gains on bands 0 to 2. Its
            // values are not the exact negatives of the boost values.
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1611887f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Treble Boost leaves bands 0 to 5 at 0f and raises 2000 to 16000, with the largest
            // value at 8000.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudAlphaWireless;
            newEqPreset.Name = "Treble Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.1875031f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.4581661f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0.4713332f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0.2260301f });
            newEqPresets.Add(newEqPreset);

            // Treble Cut lowers 2000 to 16000. The 4000 and 8000 bands share one value.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudAlphaWireless;
            newEqPreset.Name = "Treble Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = -0.2128827f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2514097f });
            newEqPresets.Add(newEqPreset);

            // In Voice Chat, 1000 is the only band set to 1f, the three lowest and two highest
            // bands are negative, and the bands from 250 to 4000 are positive.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudAlphaWireless;
            newEqPreset.Name = "Voice Chat";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.8449172f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.4450187f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1094947f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.3937925f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.7161495f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 1f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.5615541f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.1358091f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.7415291f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.8834441f });
            newEqPresets.Add(newEqPreset);

            // Gaming has mixed signs: 64, 125 and 16000 are negative, 8000 is 0f, and the other
            // six bands are positive.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudAlphaWireless;
            newEqPreset.Name = "Gaming";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.1097381f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.1480217f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1482445f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.08389144f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.2004473f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.3420977f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.4323187f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.2518767f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2772571f });
            newEqPresets.Add(newEqPreset);

            // Balanced sets only the 1000 and 4000 bands, both to the same value. The other eight
            // bands stay at 0f.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudAlphaWireless;
            newEqPreset.Name = "Balanced";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.4326235f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.4326235f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // The list order (Bass Boost, Bass Cut, Treble Boost, Treble Cut, Voice Chat, Gaming,
            // Balanced) is the order these presets take in Equalizers after a reset.
            return newEqPresets;
        }

        /// <summary>
        /// Builds seven built-in presets tagged Headset_CloudStinger2Wireless. Names, bands and
        /// gains are the same as in the CloudAlphaWireless factory.
        /// </summary>
        public static List<EqualizerPreset> GetDefaultStinger2WirelessEqualizers()
        {
            List<EqualizerPreset> newEqPresets = new List<EqualizerPreset>();
            // Bass Boost: bands 0 to 2 raised, the same values as the Alpha table, and bands 3 to
            // 9 at 0f.
            var newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudStinger2Wireless;
            newEqPreset.Name = "Bass Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.1743361f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Bass Cut: bands 0 to 2 negative, and the remaining seven at 0f.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudStinger2Wireless;
            newEqPreset.Name = "Bass Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1611887f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Treble Boost: bands 6 to 9 raised, and bands 0 to 5 at 0f.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudStinger2Wireless;
            newEqPreset.Name = "Treble Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.1875031f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.4581661f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0.4713332f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0.2260301f });
            newEqPresets.Add(newEqPreset);

            // Treble Cut: bands 6 to 9 negative, with 4000 and 8000 sharing one value.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudStinger2Wireless;
            newEqPreset.Name = "Treble Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = -0.2128827f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2514097f });
            newEqPresets.Add(newEqPreset);

            // Voice Chat: the same gains as the Alpha Voice Chat, with 1000 at 1f.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudStinger2Wireless;
            newEqPreset.Name = "Voice Chat";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.8449172f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.4450187f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1094947f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.3937925f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.7161495f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 1f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.5615541f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.1358091f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.7415291f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.8834441f });
            newEqPresets.Add(newEqPreset);

            // Gaming: the same gains as the Alpha Gaming preset, with 8000 at 0f.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudStinger2Wireless;
            newEqPreset.Name = "Gaming";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.1097381f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.1480217f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1482445f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.08389144f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.2004473f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.3420977f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.4323187f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.2518767f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2772571f });
            newEqPresets.Add(newEqPreset);

            // Balanced: only the 1000 and 4000 bands are set, to one shared value.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudStinger2Wireless;
            newEqPreset.Name = "Balanced";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.4326235f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.4326235f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // The same seven presets in the same order as the Alpha factory, but each is a
            // separate object.
            return newEqPresets;
        }

        /// <summary>
        /// Builds seven built-in presets tagged Headset_CloudMIXBuds, with the same names and gains
        /// as the CloudAlphaWireless and Stinger2Wireless factories.
        /// </summary>
        public static List<EqualizerPreset> GetDefaultCloudMIXBudsEqualizers()
        {
            List<EqualizerPreset> newEqPresets = new List<EqualizerPreset>();
            // Bass Boost: the 32 and 64 bands share one gain, 125 is lower, and the rest are 0f.
            var newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudMIXBuds;
            newEqPreset.Name = "Bass Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.1743361f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Bass Cut: negative values on the three lowest bands only.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudMIXBuds;
            newEqPreset.Name = "Bass Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1611887f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Treble Boost: the four highest bands only, and the lower six are 0f.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudMIXBuds;
            newEqPreset.Name = "Treble Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.1875031f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.4581661f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0.4713332f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0.2260301f });
            newEqPresets.Add(newEqPreset);

            // Treble Cut: the four highest bands are negative, and 4000 and 8000 are equal.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudMIXBuds;
            newEqPreset.Name = "Treble Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = -0.2128827f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2514097f });
            newEqPresets.Add(newEqPreset);

            // Voice Chat: negative at both ends, positive in the middle, and 1f at 1000.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudMIXBuds;
            newEqPreset.Name = "Voice Chat";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.8449172f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.4450187f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1094947f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.3937925f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.7161495f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 1f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.5615541f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.1358091f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.7415291f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.8834441f });
            newEqPresets.Add(newEqPreset);

            // Gaming: the same ten values as the Alpha and Stinger2 Gaming presets.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudMIXBuds;
            newEqPreset.Name = "Gaming";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.1097381f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.1480217f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1482445f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.08389144f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.2004473f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.3420977f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.4323187f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.2518767f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2772571f });
            newEqPresets.Add(newEqPreset);

            // Balanced: 1000 and 4000 share one positive value, and all other bands are 0f.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudMIXBuds;
            newEqPreset.Name = "Balanced";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.4326235f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.4326235f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Like the other factories, this returns a new list of new objects on each call.
            return newEqPresets;
        }

        /// <summary>
        /// Builds seven built-in presets tagged Headset_CloudIIWirelessDTS. The first four match
        /// the Alpha tables, while Voice Chat, Gaming and Balanced use their own gains.
        /// </summary>
        public static List<EqualizerPreset> GetDefaultCloudIIWirelessDTSEqualizers()
        {
            List<EqualizerPreset> newEqPresets = new List<EqualizerPreset>();
            // Bass Boost: the same three raised low bands as the Alpha table.
            var newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIIWirelessDTS;
            newEqPreset.Name = "Bass Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.1743361f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Bass Cut: the same three lowered low bands as the Alpha table.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIIWirelessDTS;
            newEqPreset.Name = "Bass Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1611887f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Treble Boost: the same four raised high bands as the Alpha table.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIIWirelessDTS;
            newEqPreset.Name = "Treble Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.1875031f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.4581661f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0.4713332f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0.2260301f });
            newEqPresets.Add(newEqPreset);

            // Treble Cut: the same four lowered high bands as the Alpha table.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIIWirelessDTS;
            newEqPreset.Name = "Treble Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = -0.2128827f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2514097f });
            newEqPresets.Add(newEqPreset);

            // This Voice Chat differs from the Alpha one: bands 32 to 250 and 4000 to 16000 are
            // negative, and only 500 to 2000 are positive. No band reaches 1f. The 8000 and 16000
            // values equal the Alpha ones.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIIWirelessDTS;
            newEqPreset.Name = "Voice Chat";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.3931625f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.4063295f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.2513286f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = -0.006024761f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.3548592f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.3680262f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.1358902f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = -0.2385671f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.7415291f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.8834441f });
            newEqPresets.Add(newEqPreset);

            // This Gaming preset is positive from 32 to 4000, 0f at 8000, and negative only at
            // 16000. Its peak is at 1000.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIIWirelessDTS;
            newEqPreset.Name = "Gaming";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.1100428f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.08419622f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.01941548f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.05834882f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.3548592f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.5226216f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.4324006f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.1617377f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2254001f });
            newEqPresets.Add(newEqPreset);

            // Balanced here sets every band. 32 and 64 share one value, as do 125 and 250, and the
            // bands from 4000 up are negative.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIIWirelessDTS;
            newEqPreset.Name = "Balanced";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.2129442f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.2129442f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.2002638f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.2002638f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.3036526f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.3032864f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.1617377f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = -0.006024761f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.1611076f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.470663f });
            newEqPresets.Add(newEqPreset);

            // The same seven preset names and order as the Alpha factory.
            return newEqPresets;
        }

        /// <summary>
        /// Builds seven built-in presets tagged Headset_Cloud2CoreWireless, with the same gains as
        /// the Alpha factory. It is also used for Headset_Cloud2CoreWirelessTread and for Ralphie
        /// with the Tread remote, which is why those presets carry this tag.
        /// </summary>
        public static List<EqualizerPreset> GetDefaultCloud2CoreWirelessEqualizers()
        {
            List<EqualizerPreset> newEqPresets = new List<EqualizerPreset>();
            // Bass Boost: raised 32, 64 and 125 bands, and 0f above.
            var newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud2CoreWireless;
            newEqPreset.Name = "Bass Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.4064721f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.1743361f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Bass Cut: lowered 32, 64 and 125 bands, and 0f above.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud2CoreWireless;
            newEqPreset.Name = "Bass Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.3806452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1611887f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Treble Boost: raised 2000 to 16000 bands, and 0f below.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud2CoreWireless;
            newEqPreset.Name = "Treble Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.1875031f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.4581661f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0.4713332f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0.2260301f });
            newEqPresets.Add(newEqPreset);

            // Treble Cut: lowered 2000 to 16000 bands, and 0f below.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud2CoreWireless;
            newEqPreset.Name = "Treble Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = -0.2128827f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.4835457f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2514097f });
            newEqPresets.Add(newEqPreset);

            // Voice Chat: the Alpha values, with 1f at 1000 and the extremes negative.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud2CoreWireless;
            newEqPreset.Name = "Voice Chat";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.8449172f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.4450187f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1094947f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.3937925f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.7161495f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 1f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.5615541f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.1358091f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.7415291f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.8834441f });
            newEqPresets.Add(newEqPreset);

            // Gaming: the Alpha values, with 8000 at 0f and 16000 negative.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud2CoreWireless;
            newEqPreset.Name = "Gaming";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.1097381f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.1480217f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.1482445f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.08389144f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.2004473f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.3420977f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.4323187f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.2518767f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.2772571f });
            newEqPresets.Add(newEqPreset);

            // Balanced: the Alpha values, with only 1000 and 4000 set.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud2CoreWireless;
            newEqPreset.Name = "Balanced";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.4326235f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.4326235f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // ResetSingleDeviceAudio removes by this list's shared BelongTo, which is
            // Headset_Cloud2CoreWireless for all seven entries.
            return newEqPresets;
        }

        /// <summary>
        /// Builds six built-in presets tagged Headset_Cloud3Wireless. There is no Voice Chat,
        /// Gaming or Balanced; Clarity and Optimizer take their place. The gain values differ from
        /// the seven-preset factories.
        /// </summary>
        public static List<EqualizerPreset> GetDefaultCloud3WirelessEqualizers()
        {
            List<EqualizerPreset> newEqPresets = new List<EqualizerPreset>();
            // Unlike the Alpha table, the 32 and 64 bands carry different values here, and 125 is
            // lower again.
            var newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud3Wireless;
            newEqPreset.Name = "Bass Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.46780682f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.45312414f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.23722917f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Bass Cut: 32 and 64 share one negative value, and 125 is about half as deep.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud3Wireless;
            newEqPreset.Name = "Bass Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.45348683f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.45348683f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.22284067f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Treble Boost: 4000 and 8000 share the largest value, and 2000 and 16000 are lower.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud3Wireless;
            newEqPreset.Name = "Treble Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.25191185f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.49662945f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0.49662945f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0.2230892f });
            newEqPresets.Add(newEqPreset);

            // Treble Cut is symmetric: 2000 and 16000 share one value, and so do 4000 and 8000.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud3Wireless;
            newEqPreset.Name = "Treble Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = -0.25166243f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = -0.51106364f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.51106364f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.25166243f });
            newEqPresets.Add(newEqPreset);

            // Clarity leaves 32, 64 and 16000 at 0f. It peaks with equal values at 500 and 1000,
            // and 250 and 2000 are also equal.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud3Wireless;
            newEqPreset.Name = "Clarity";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.2659833f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.48187828f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.611307f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.611307f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.48187828f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.3236277f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0.1512381f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Optimizer uses short decimal gains: positive on the three lowest bands, negative at
            // 500 and 1000, and 0f elsewhere.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_Cloud3Wireless;
            newEqPreset.Name = "Optimizer";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.4f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.25f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.15f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = -0.1f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = -0.15f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Six presets are returned, in the order Bass Boost, Bass Cut, Treble Boost, Treble
            // Cut, Clarity, Optimizer.
            return newEqPresets;
        }

        /// <summary>
        /// Builds six built-in presets tagged Headset_CloudIII. The first five are the same as the
        /// Cloud3Wireless set; only Optimizer has different gains.
        /// </summary>
        public static List<EqualizerPreset> GetDefaultCloudIIIEqualizers()
        {
            List<EqualizerPreset> newEqPresets = new List<EqualizerPreset>();
            // Bass Boost: the same three low-band values as the Cloud3Wireless table.
            var newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIII;
            newEqPreset.Name = "Bass Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.46780682f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.45312414f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.23722917f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Bass Cut: the same values as Cloud3Wireless, with 32 and 64 equal.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIII;
            newEqPreset.Name = "Bass Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = -0.45348683f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = -0.45348683f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = -0.22284067f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // Treble Boost: the same values as Cloud3Wireless, with 4000 and 8000 equal.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIII;
            newEqPreset.Name = "Treble Boost";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.25191185f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.49662945f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0.49662945f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0.2230892f });
            newEqPresets.Add(newEqPreset);

            // Treble Cut: the same symmetric values as Cloud3Wireless.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIII;
            newEqPreset.Name = "Treble Cut";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = -0.25166243f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = -0.51106364f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = -0.51106364f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = -0.25166243f });
            newEqPresets.Add(newEqPreset);

            // Clarity: the same values as Cloud3Wireless, with the peak at 500 and 1000.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIII;
            newEqPreset.Name = "Clarity";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.2659833f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.48187828f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0.611307f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0.611307f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0.48187828f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.3236277f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0.1512381f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // This Optimizer has no negative band. Bands 0 to 3 fall step by step from 32 to 250,
            // 4000 is the only other band set, and the rest are 0f.
            newEqPreset = new EqualizerPreset { IsBuiltInPreset = true };
            newEqPreset.BelongTo = SelviTecDeviceModel.Headset_CloudIII;
            newEqPreset.Name = "Optimizer";
            newEqPreset.Bands.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0.29480508f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0.20888251f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0.13655452f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0.07891011f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0.23716067f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0f });
            newEqPreset.Bands.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0f });
            newEqPresets.Add(newEqPreset);

            // The same six names and order as the Cloud3Wireless factory, with new objects on
            // every call.
            return newEqPresets;
        }

        /// <summary>
        /// Resets only the key part. Both lists are emptied in place, so the list instances are
        /// kept.
        /// </summary>
        public void ResetKeys()
        {
            this.UseBaseKeyAssignments = false;
            this.Assignments.Clear();
            this.Macros.Clear();
        }

        /// <summary>
        /// The three resets touch separate fields, so their order does not change the result. ID
        /// and NoNeedWorkaround are left as they are.
        /// </summary>
        public void Reset()
        {
            this.ResetAudio();
            this.ResetLights();
            this.ResetKeys();
        }
    }
}
