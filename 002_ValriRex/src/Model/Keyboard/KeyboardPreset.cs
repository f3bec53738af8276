/*
 * Keyboard preset holding lighting effects, key assignments, macros and shortcut-blocking options,
 * with binary persistence. The constructor sets NoNeedWorkaround when a keyboard device is found
 * and then calls Reset, which runs ResetKeys and then ResetLights to fill in defaults. Deserialize
 * reads fields in the order Serialize writes them and skips by version the fields that older data
 * lacks. Any field added to Serialize needs a matching gated read at the same position.
 */
using System;
using ValriRex.Effects.Keyboard;
using ValriRex.Common;
using ValriRex.Devices;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Model.Keyboard
{
    public class KeyboardPreset : IPersistObject
    {
        private const int HEADER = 824960061;

        public Guid ID { get; set; }

        public List<KeyboardEffect> Effects { get; private set; }
        public List<KeyAssignment> Assignments { get; private set; }
        public List<Macro> Macros { get; private set; }

        public bool UseBaseEffects { get; set; }
        public bool UseBaseKeyAssignments { get; set; }
        public bool NoNeedWorkaround { get; set; }


        public bool GameMode { get; set; }
        public bool DisableWinKey { get; set; }
        public bool DisableAltTab { get; set; }
        public bool DisableAltF4 { get; set; }
        public bool DisableCtrlEsc { get; set; }
        public bool DisableShiftTab { get; set; }

        public KeyCode FunctionLockKey { get; set; }
        public Color FunctionLockColor { get; set; }

        public KeyboardPreset()
        {
            Effects = new List<KeyboardEffect>();
            Assignments = new List<KeyAssignment>();
            Macros = new List<Macro>();
            ID = Guid.NewGuid();
            if (SelviTecCenter.Center.FindDevice<SelviTecKeyboardDevice>() != null)
            {
                NoNeedWorkaround = true;
            }
            Reset();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);
            writer.Write(ID.ToByteArray()); //16 bytes = 4 + 4 + 4 + 4
            writer.Write(UseBaseEffects);
            writer.Write(UseBaseKeyAssignments);
            writer.Write(NoNeedWorkaround);
            writer.Write(GameMode);
            // The Disable flags are written in the order AltF4, AltTab, CtrlEsc, ShiftTab, WinKey,
            // not in declaration order; Deserialize reads them in this same order.
            writer.Write(DisableAltF4);
            writer.Write(DisableAltTab);
            writer.Write(DisableCtrlEsc);
            writer.Write(DisableShiftTab);
            writer.Write(DisableWinKey);
            writer.Write((int)FunctionLockKey);
            FunctionLockColor.Serialize(writer);
            Effects.SerializePersistObjects(writer);
            Assignments.SerializePersistObjects(writer);
            Macros.SerializePersistObjects(writer);
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("KeyboardPreset.Deserialize");
            }
            // Before version 15 no ID is stored, so the Guid from the constructor stays.
            if (version >= 15)
            {
                ID = new Guid(reader.ReadBytes(16));
            }
            UseBaseEffects = reader.ReadBoolean();
            UseBaseKeyAssignments = reader.ReadBoolean();
            if (version > 12)
            {
                NoNeedWorkaround = reader.ReadBoolean();
            }
            if (version >= 19)
            {
                GameMode = reader.ReadBoolean();
            }
            DisableAltF4 = reader.ReadBoolean();
            DisableAltTab = reader.ReadBoolean();
            DisableCtrlEsc = reader.ReadBoolean();
            DisableShiftTab = reader.ReadBoolean();
            DisableWinKey = reader.ReadBoolean();
            // For data older than version 21, FunctionLockKey and FunctionLockColor keep their
            // current values, such as Void and white as set by Reset in the constructor.
            if (version >= 21)
            {
                FunctionLockKey = (KeyCode)reader.ReadInt32();
                FunctionLockColor = new Color(reader, version);
            }

            // Clearing first drops the default wave effect that Reset added in the constructor, so
            // the loaded lists hold only the stored entries.
            Effects.Clear();
            Assignments.Clear();
            Macros.Clear();

            // Effects are read by hand: an Int32 count, then that many entries, each built by
            // KeyboardEffect.CreateEffect. A count of zero or less adds nothing.
            int effects = reader.ReadInt32();
            for (int i = 0; i < effects; i++)
            {
                Effects.Add(KeyboardEffect.CreateEffect(reader, version));
            }
            Assignments.DeserializePersistObjects(reader, version);
            Macros.DeserializePersistObjects(reader, version);
        }

        public void ResetLights()
        {
            UseBaseEffects = false;
            Effects.Clear();
            Effects.Add(new KeyboardWaveEffect(null));
        }

        public void ResetKeys()
        {
            UseBaseKeyAssignments = false;
            // DisableWinKey is the only shortcut block switched on by default.
            DisableWinKey = true;
            DisableAltF4 = false;
            DisableAltTab = false;
            DisableCtrlEsc = false;
            DisableShiftTab = false;
            GameMode = false;
            Assignments.Clear();
            Macros.Clear();

            FunctionLockKey = KeyCode.Void;
            FunctionLockColor = Color.FromRGB(0xFF, 0xFF, 0xFF);
        }

        /// <summary>
        /// Keys are reset before lights. The two parts change disjoint fields, and callers can also
        /// run either one alone.
        /// </summary>
        public void Reset()
        {
            ResetKeys();
            ResetLights();
        }
    }
}
