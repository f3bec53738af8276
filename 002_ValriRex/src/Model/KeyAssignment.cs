/*
 * Describes what one keyboard key does: which kind of action it is mapped to, the settings for
 * each kind, and a color. The record is a marker Int32, the ID, fixed-width fields, a color and a
 * path string. Reading checks the marker and uses the format version to skip fields that older
 * streams lack. Clone and EqualsTo let callers copy an assignment and compare two assignments by
 * the setting that matters for their mapping type.
 */
using ValriRex.Common;
using System;
using System.IO;

namespace ValriRex.Model
{
    public class KeyAssignment : IPersistObject
    {
        private const int HEADER = 752374987;

        public Guid ID { get; set; }

        /// <summary>
        /// Keyboard key name
        /// </summary>
        public KeyCode Key { get; set; }

        /// <summary>
        /// Key mapping type
        /// </summary>
        public AssignmentType AssignmentType { get; set; }

        /// <summary>
        /// Keyboard fucntion
        /// </summary>
        public KeyCode KeyboardFunction { get; set; }

        /// <summary>
        /// Mouse function
        /// </summary>
        public MouseFunctionType MouseFunction { get; set; }

        /// <summary>
        /// Multimedia type
        /// </summary>
        public MultimediaType Multimedia { get; set; }

        /// <summary>
        /// Marcro unique ID
        /// </summary>
        public Guid MacroID { get; set; }

        /// <summary>
        /// Marcro playing option, once, repeat, toggle
        /// </summary>
        public PlaybackOption MacroPlaybackOption { get; set; }

        /// <summary>
        /// Marco playing times
        /// </summary>
        public ushort MacroTimes { get; set; }

        /// <summary>
        /// Windows shortcut type
        /// </summary>
        public WindowsShortcutType WindowsShortcut { get; set; }

        /// <summary>
        /// Applicaton open type
        /// </summary>
        public OpenType Open { get; set; }

        /// <summary>
        /// Application open path
        /// </summary>
        public string Path { get; set; }
        public Color FunctionLockColor { get; set; }

        /// <summary>
        /// FunctionLockColor starts as white, 255, 255, 255.
        /// </summary>
        public KeyAssignment()
        {
            AssignmentType = AssignmentType.Default;
            ID = System.Guid.NewGuid();
            FunctionLockColor = Color.FromRGB(255, 255, 255);
        }

        /// <summary>
        /// Write kye assignment data to stream
        /// </summary>
        /// <param name="writer">Binary data writer</param>
        public void Serialize(BinaryWriter writer)
        {
            // Field order and widths must match Deserialize exactly. Key and KeyboardFunction are
            // written as UInt16, the other enums as single bytes, MacroTimes as UInt16, and the
            // two GUIDs as 16 bytes each. The casts cut off any enum value wider than its slot.
            writer.Write(HEADER);

            if (Path == null)
            {
                Path = string.Empty;
            }

            writer.Write(ID.ToByteArray());
            writer.Write((ushort)Key);
            writer.Write((byte)AssignmentType);
            writer.Write((ushort)KeyboardFunction);
            writer.Write((byte)MouseFunction);
            writer.Write((byte)Multimedia);
            writer.Write(MacroID.ToByteArray());
            writer.Write((byte)MacroPlaybackOption);
            writer.Write((UInt16)MacroTimes);
            writer.Write((byte)WindowsShortcut);
            writer.Write((byte)Open);
            FunctionLockColor.Serialize(writer);
            writer.Write(Path);
        }

        /// <summary>
        /// Only Deserialize runs here, not the parameterless constructor, so fields that the stream
        /// version does not carry keep their type defaults rather than the constructor's values.
        /// </summary>
        public KeyAssignment(BinaryReader reader, int version)
        {
            Deserialize(reader, version);
        }

        /// <summary>
        /// Read key assignment data from stream
        /// </summary>
        /// <param name="reader">Binary data reader</param>
        public void Deserialize(BinaryReader reader, int version)
        {
            var header = reader.ReadInt32();
            if (header != HEADER)
            {
                throw new FormatException("KeyAssignment.Deserialize");
            }

            // Streams older than version 15 have no ID; for version 14 the next read is Key.
            if (version >= 15)
            {
                ID = new System.Guid(reader.ReadBytes(16));
            }

            Key = (KeyCode)reader.ReadUInt16();
            AssignmentType = (AssignmentType)reader.ReadByte();
            KeyboardFunction = (KeyCode)reader.ReadUInt16();
            MouseFunction = (MouseFunctionType)reader.ReadByte();
            Multimedia = (MultimediaType)reader.ReadByte();
            MacroID = new System.Guid(reader.ReadBytes(16));
            MacroPlaybackOption = (PlaybackOption)reader.ReadByte();
            MacroTimes = reader.ReadUInt16();
            WindowsShortcut = (WindowsShortcutType)reader.ReadByte();
            Open = (OpenType)reader.ReadByte();
            // The color is present only from version 24 on; at version 23 or below, Path follows
            // Open directly.
            if (version > 23)
            {
                FunctionLockColor = new Color(reader, version);
            }
            Path = reader.ReadString();
        }

        /// <summary>
        /// The clone gets a new ID from the constructor rather than this ID, while every other
        /// stored setting is copied.
        /// </summary>
        public KeyAssignment Clone()
        {
            KeyAssignment clone = new KeyAssignment();
            clone.Key = Key;
            clone.AssignmentType = AssignmentType;
            clone.KeyboardFunction = KeyboardFunction;
            clone.MouseFunction = MouseFunction;
            clone.Multimedia = Multimedia;
            clone.MacroID = MacroID;
            clone.MacroPlaybackOption = MacroPlaybackOption;
            clone.MacroTimes = MacroTimes;
            clone.WindowsShortcut = WindowsShortcut;
            clone.Open = Open;
            clone.Path = Path;
            clone.FunctionLockColor = FunctionLockColor;
            return clone;
        }

        /// <summary>
        /// Two assignments match only if they bind the same Key and the same AssignmentType, and
        /// then only the setting for that type is compared. For example, two Macro assignments on
        /// one key with equal MacroID are equal even if their MacroTimes differ.
        /// </summary>
        public bool EqualsTo(KeyAssignment ka)
        {
            if (ka == null || ka.Key != Key)
            {
                return false;
            }

            if (ka.AssignmentType == AssignmentType)
            {
                switch (ka.AssignmentType)
                {
                    case AssignmentType.KeyboardFunction:
                        return KeyboardFunction == ka.KeyboardFunction;

                    case AssignmentType.MouseFunction:
                        return MouseFunction == ka.MouseFunction;

                    case AssignmentType.Multimedia:
                        return Multimedia == ka.Multimedia;

                    case AssignmentType.Macro:
                        return MacroID.Equals(ka.MacroID);

                    case AssignmentType.WindowsShortcut:
                        return WindowsShortcut == ka.WindowsShortcut;

                    case AssignmentType.Open:
                        return Open == ka.Open && string.Equals(Path, ka.Path);
                    // A disabled key has no setting to compare, so a matching key and type are
                    // enough.
                    case AssignmentType.Disabled:
                        return true;
                }
            }
            // Reached when the types differ, or for a type with no case above such as Default, so
            // two identical Default assignments are not equal.
            return false;
        }
    }
}
