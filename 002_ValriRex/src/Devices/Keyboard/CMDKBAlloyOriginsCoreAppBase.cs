/*
 * Implements request/response commands for a keyboard, all following one pattern. Execute creates
 * a buffer from the device, writes the command header through the inherited InitCommand, sends it
 * with SetOutputReport, then reads a reply for the same command and takes fields from fixed
 * offsets, mostly from byte 5 on. Read commands copy the reply into public properties and leave
 * them unchanged when the device returns null; some also raise the inherited Handler. The key-map
 * writer turns a KeyboardPreset into 8-byte per-key records and builds a macro for every macro or
 * shortcut binding. It uploads those macros through the macro writer first, then streams the key
 * records in 60-byte chunks, and the macro writer sends its 4-byte step records the same way.
 */
using ValriRex.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using ValriRex.Model;
using System.Linq;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Reads the game-mode switches for BoardProfileID with command 0x14. Each flag is true only
    /// when its reply byte is exactly 0x01, so any other value, 0xFF included, reads as off.
    /// </summary>
    public class CMDKBAlloyOriginsCoreGetGameModeInfo : CMDKBAlloyOriginsCoreBase
    {
        public CMDKBAlloyOriginsCoreGetGameModeInfo() : base() { }

        /// <summary>
        /// Filled from reply byte 5; the other four flags follow at bytes 6 to 9 in declaration
        /// order.
        /// </summary>
        public bool AltTab
        {
            get;
            set;
        } = false;

        public bool AltF4
        {
            get;
            set;
        } = false;

        public bool ShiftTab
        {
            get;
            set;
        } = false;

        public bool CtrlEsc
        {
            get;
            set;
        } = false;


        public bool GameMode
        {
            get;
            set;
        } = false;

        public override void Execute(SelviTecDevice device)
        {
            var Command = 0x14;
            var Buffer = device.CreateBuffer();

            InitCommand(Buffer, (byte)Command);
            // BoardProfileID goes in byte 2, after the header that InitCommand writes.
            Buffer[2] = BoardProfileID;

            device.SetOutputReport(Command, Buffer);

            // The reply replaces the request buffer. A null reply leaves all five flags at their
            // earlier values, which are false on a new instance.
            Buffer = device.GetInputReport(Command);

            if (Buffer != null)
            {
                AltTab = Buffer[5] == 0x01;
                AltF4 = Buffer[6] == 0x01;
                ShiftTab = Buffer[7] == 0x01;
                CtrlEsc = Buffer[8] == 0x01;
                GameMode = Buffer[9] == 0x01;
            }
        }
    }

    /// <summary>
    /// Switches the keyboard to BoardProfileID with command 0x95: byte 4 is set to 1 and byte 5
    /// carries the profile. The constructor sets the inherited Skip flag, which the macro writer
    /// below clears.
    /// </summary>
    public class CMDKBAlloyOriginsCoreSetProfile : CMDKBAlloyOriginsCoreBase
    {
        public CMDKBAlloyOriginsCoreSetProfile() : base()
        {
            Skip = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            var Command = 0x95;
            var Buffer = device.CreateBuffer();

            InitCommand(Buffer, (byte)Command);
            Buffer[4] = 1;
            Buffer[5] = BoardProfileID;
            device.SetOutputReport(Command, Buffer);
            // The feature report is read back but its contents are not inspected, and Handler is
            // raised with a null argument whatever came back.
            Buffer = device.GetFeatureReport((byte)Command);

            if (Handler != null)
            {
                Handler(this, null);
            }
        }
    }

    /// <summary>
    /// Reads three preset GUIDs with command 0x13, sending one request per slot.
    /// </summary>
    public class CMDKBAlloyOriginsCoreGetSyncPresets : CMDKBAlloyOriginsCoreBase
    {
        /// <summary>
        /// Holds slots 0 to 2. A slot whose reply was null keeps Guid.Empty, the default value in a
        /// new Guid array.
        /// </summary>
        public Guid[] IDs
        {
            get;
            private set;
        }

        public CMDKBAlloyOriginsCoreGetSyncPresets() : base()
        {
            IDs = new Guid[3];
        }

        public override void Execute(SelviTecDevice device)
        {
            var Command = 0x13;
            var Buffer = device.CreateBuffer();
            
            for (var i = 0; i < 3; i++)
            {
                // The same buffer serves all three requests, so it is cleared first to drop bytes
                // left from the previous pass.
                Common.Utils.ZeroBuffer(Buffer);
                InitCommand(Buffer, (byte)Command);
                // The slot number, counted from 1, goes in the high nibble of byte 2, so slots 0,
                // 1 and 2 send 0x10, 0x20 and 0x30.
                Buffer[2] = (byte)((i + 1) << 4);
                Buffer[4] = 50;
                device.SetOutputReport(Command, Buffer);

                var Response = device.GetInputReport(Command);
                if (Response != null)
                {
                    var Data = new byte[16];
                    // The 16 GUID bytes start at reply offset 5 and go to the Guid(byte[])
                    // constructor as they are. That constructor reads the first three GUID fields
                    // in little-endian order.
                    Array.Copy(Response, 5, Data, 0, 16);
                    IDs[i] = new Guid(Data);
                }
            }
        }
    }

    /// <summary>
    /// Reads the current profile number with command 0x15.
    /// </summary>
    public class CMDKBAlloyOriginsCoreGetProfile : CMDKBAlloyOriginsCoreBase
    {
        public CMDKBAlloyOriginsCoreGetProfile() : base()
        {
            // ProfileID is 1 until a reply arrives, and a null reply leaves it at 1.
            ProfileID = 1;
        }

        public override void Execute(SelviTecDevice device)
        {
            var Command = 0x15;
            var Buffer = device.CreateBuffer();

            InitCommand(Buffer, (byte)Command);

            device.SetOutputReport(Command, Buffer);

            Buffer = device.GetInputReport(Command);
            if (Buffer != null)
            {
                // Reply byte 5 is the profile number.
                ProfileID = Buffer[5];
            }
        }
    }

    /// <summary>
    /// Sends command 0x30 for BoardProfileID, asking for chunk 1 with length 0x3C (60, the chunk
    /// size the writers below use), and reads one reply.
    /// </summary>
    public class CMDKBAlloyOriginsCoreGetKeyMatrix : CMDKBAlloyOriginsCoreBase
    {
        /// <summary>
        /// Allocated by the constructor as 0x90 (144) rows of 4 zero bytes each.
        /// </summary>
        public byte[][] Matrix
        {
            get;
            private set;
        }

        public CMDKBAlloyOriginsCoreGetKeyMatrix() : base()
        {
            Matrix = new byte[0x90][];
            for (var i = 0; i < Matrix.Length; i++)
            {
                Matrix[i] = new byte[4];
            }        
        }

        public override void Execute(SelviTecDevice device)
        {
            var Command = 0x30;
            var Buffer = device.CreateBuffer();

            InitCommand(Buffer, (byte)Command, BoardProfileID, 0);
            // Byte 3 is a chunk sequence number counted from 1 and byte 4 a payload length, the
            // same layout the key-map and macro writers use.
            Buffer[3] = 1;
            Buffer[4] = 0x3C;
            device.SetOutputReport(Command, Buffer);
            Buffer = device.GetInputReport(Command);
        }
    }

    /// <summary>
    /// Reads the backlight brightness with command 0x27 and reports it through Handler.
    /// </summary>
    public class CMDKBAlloyOriginsCoreGetBrightness : CMDKBAlloyOriginsCoreBase
    {
        public byte BrightnessLevel
        {
            get;
            set;
        }

        public override void Execute(SelviTecDevice device)
        {
            var Command = 0x27;
            var Buffer = device.CreateBuffer();

            // Only byte 1 is set here, without InitCommand, so the rest of the buffer is sent
            // exactly as CreateBuffer returned it.
            Buffer[1] = (byte)Command;
            device.SetOutputReport(Command, Buffer);
            Buffer = device.GetInputReport(Command);
            if (Buffer != null)
            {
                BrightnessLevel = Buffer[5];
            }

            // Handler receives BrightnessLevel even when the reply was null. In that case the
            // value is the previous one, which is 0 on a new instance.
            if (Handler != null)
            {
                Handler(this, BrightnessLevel);
            }
        }
    }

    /// <summary>
    /// Writes a KeyboardPreset's key assignments to the device with command 0xB0, uploading any
    /// macros they need beforehand.
    /// </summary>
    public class CMDKBAlloyOriginsCoreSetKeyMatrix : CMDKBAlloyOriginsCoreBase
    {
        /// <summary>
        /// When this is null, Execute returns without sending anything.
        /// </summary>
        public ValriRex.Model.Keyboard.KeyboardPreset Setting
        {
            get;
            set;
        }

        /// <summary>
        /// Maps a key to its slot in the device key table. Slots run from 0x00 to 0x5F in groups of
        /// eight, and 0x35, 0x55 and 0x5D have no key. Any key not listed throws
        /// NotSupportedException, which aborts Execute midway. Every slot is below 0x60, so slot ×
        /// 8 always falls inside the 768-byte table built in Execute.
        /// </summary>
        private byte GetKeyCodeIndex(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Escape: 
                    return 0x0;
                case KeyCode.Tilde: 
                    return 0x1;
                case KeyCode.Tab:
                    return 0x2;
                case KeyCode.Caps:
                    return 0x3;
                case KeyCode.LShift:
                    return 0x4;
                case KeyCode.LCtrl:
                    return 0x5;
                case KeyCode.F12:
                    return 0x6;
                case KeyCode.Plus:
                    return 0x7;
                case KeyCode.F1:
                    return 0x8;
                case KeyCode.Digit_1:
                    return 0x9;
                case KeyCode.Q:
                    return 0xA;
                case KeyCode.A:
                    return 0xB;
                case KeyCode.K45:
                    return 0xC;
                case KeyCode.LWin:
                    return 0xD;
                case KeyCode.Print:
                    return 0xE;
                case KeyCode.K14:
                    return 0xF;

                case KeyCode.F2:
                    return 0x10;
                case KeyCode.Digit_2:
                    return 0x11;
                case KeyCode.W:
                    return 0x12;
                case KeyCode.S:
                    return 0x13;
                case KeyCode.Z:
                    return 0x14;
                case KeyCode.LAlt:
                    return 0x15;
                case KeyCode.Scroll:
                    return 0x16;
                case KeyCode.Backspace:
                    return 0x17;

                case KeyCode.F3:
                    return 0x18;
                case KeyCode.Digit_3:
                    return 0x19;
                case KeyCode.E:
                    return 0x1A;
                case KeyCode.D:
                    return 0x1B;
                case KeyCode.X:
                    return 0x1C;
                case KeyCode.K131:
                    return 0x1D;
                case KeyCode.Pause:
                    return 0x1E;
                case KeyCode.Delete:
                    return 0x1F;

                case KeyCode.F4:
                    return 0x20;
                case KeyCode.Digit_4:
                    return 0x21;
                case KeyCode.R:
                    return 0x22;
                case KeyCode.F:
                    return 0x23;
                case KeyCode.C:
                    return 0x24;
                case KeyCode.Space:
                    return 0x25;
                case KeyCode.Insert:
                    return 0x26;
                case KeyCode.End:
                    return 0x27;

                case KeyCode.F5:
                    return 0x28;
                case KeyCode.Digit_5:
                    return 0x29;
                case KeyCode.T:
                    return 0x2A;
                case KeyCode.G:
                    return 0x2B;
                case KeyCode.V:
                    return 0x2C;
                case KeyCode.K132:
                    return 0x2D;
                case KeyCode.Home:
                    return 0x2E;
                case KeyCode.PageDown:
                    return 0x2F;

                case KeyCode.F6:
                    return 0x30;
                case KeyCode.Digit_6:
                    return 0x31;
                case KeyCode.Y:
                    return 0x32;
                case KeyCode.H:
                    return 0x33;
                case KeyCode.B:
                    return 0x34;

                case KeyCode.PageUp:
                    return 0x36;
                case KeyCode.RShift:
                    return 0x37;

                case KeyCode.F7:
                    return 0x38;
                case KeyCode.Digit_7:
                    return 0x39;
                case KeyCode.U:
                    return 0x3A;
                case KeyCode.J:
                    return 0x3B;
                case KeyCode.N:
                    return 0x3C;
                case KeyCode.RAlt:
                    return 0x3D;
                case KeyCode.BracketClose:
                    return 0x3E;
                case KeyCode.RCtrl:
                    return 0x3F;

                case KeyCode.F8:
                    return 0x40;
                case KeyCode.Digit_8:
                    return 0x41;
                case KeyCode.I:
                    return 0x42;
                case KeyCode.K:
                    return 0x43;
                case KeyCode.M:
                    return 0x44;
                case KeyCode.Fn:
                    return 0x45;
                case KeyCode.Backslash:
                    return 0x46;
                case KeyCode.Up:
                    return 0x47;

                case KeyCode.F9:
                    return 0x48;
                case KeyCode.Digit_9:
                    return 0x49;
                case KeyCode.O:
                    return 0x4A;
                case KeyCode.L:
                    return 0x4B;
                case KeyCode.Comma:
                    return 0x4C;
                case KeyCode.App:
                    return 0x4D;
                case KeyCode.K42:
                    return 0x4E;
                case KeyCode.Left:
                    return 0x4F;

                case KeyCode.F10:
                    return 0x50;
                case KeyCode.Digit_0:
                    return 0x51;
                case KeyCode.P:
                    return 0x52;
                case KeyCode.Semicolon:
                    return 0x53;
                case KeyCode.Dot:
                    return 0x54;

                case KeyCode.Enter:
                    return 0x56;
                case KeyCode.Down:
                    return 0x57;

                case KeyCode.F11:
                    return 0x58;
                case KeyCode.Minus:
                    return 0x59;
                case KeyCode.BracketOpen:
                    return 0x5A;
                case KeyCode.SingleQuote:
                    return 0x5B;
                case KeyCode.Slash:
                    return 0x5C;
                case KeyCode.K56:
                    return 0x5E;
                case KeyCode.Right:
                    return 0x5F;
            }

            throw new NotSupportedException();
        }


        public override void Execute(SelviTecDevice device)
        {
            if (Setting == null)
            {
                return;
            }

            var Command = 0xB0;
            // Holds one 8-byte record per slot: 0x60 slots × 8 = 768 bytes. A slot with no valid
            // assignment stays all zero.
            var KeyData = new byte[8 * 0x60];
            var Buffer = device.CreateBuffer();
            var KeyIndex = 0;
            var Index = 0;
            var Ass = (KeyAssignment)null;
            // Collects macros in the order their keys are met. A macro's position in this list is
            // both the number written into its key's record and the number it is uploaded under.
            var Macros = new List<ValriRex.Model.Macro>();

            while (Index < Setting.Assignments.Count)
            {
                Ass = Setting.Assignments[Index];
                Index++;

                // Assignments that fail validation against the preset's macros are skipped, which
                // leaves their record zero.
                if (!Utils.IsValidKeyAssignment(Ass, Setting.Macros))
                {
                    continue;
                }

                KeyIndex = GetKeyCodeIndex(Ass.Key);

                // Byte 0 of each written record repeats the record's own slot number. For example,
                // key W has slot 0x12, so its record starts at byte 0x90 and that byte is 0x12.
                KeyData[KeyIndex * 8] = GetKeyCodeIndex(Ass.Key);
                // Byte 4 gives the kind of binding (0x01 built-in function, 0x02 macro, 0xFF off).
                // Byte 5 gives the function group (1 keyboard, 2 mouse, 3 multimedia) and byte 6
                // the code within that group.
                switch (Ass.AssignmentType)
                {
                    case ValriRex.Model.AssignmentType.KeyboardFunction:
                        KeyData[KeyIndex * 8 + 4] = 0x01;

                        KeyData[KeyIndex * 8 + 5] = 0x01;
                        // The KeyboardFunction enum value is sent as is, cast to a byte.
                        KeyData[KeyIndex * 8 + 6] = (byte)Ass.KeyboardFunction;
                        break;

                    case ValriRex.Model.AssignmentType.MouseFunction:
                        KeyData[KeyIndex * 8 + 4] = 0x01;

                        KeyData[KeyIndex * 8 + 5] = 0x02;

                        // Mouse codes run 1 to 9 with 6 unused. A mouse function not listed here
                        // leaves byte 6 at 0.
                        switch (Ass.MouseFunction)
                        {
                            case ValriRex.Model.MouseFunctionType.Left:
                                KeyData[KeyIndex * 8 + 6] = 0x01;
                                break;

                            case ValriRex.Model.MouseFunctionType.Right:
                                KeyData[KeyIndex * 8 + 6] = 0x02;
                                break;

                            case ValriRex.Model.MouseFunctionType.Middle:
                                KeyData[KeyIndex * 8 + 6] = 0x03;
                                break;

                            case ValriRex.Model.MouseFunctionType.Previous:
                                KeyData[KeyIndex * 8 + 6] = 0x04;
                                break;

                            case ValriRex.Model.MouseFunctionType.Forward:
                                KeyData[KeyIndex * 8 + 6] = 0x05;
                                break;

                            case ValriRex.Model.MouseFunctionType.ScrollUp:
                                KeyData[KeyIndex * 8 + 6] = 0x07;
                                break;

                            case ValriRex.Model.MouseFunctionType.ScrollDown:
                                KeyData[KeyIndex * 8 + 6] = 0x08;
                                break;

                            case ValriRex.Model.MouseFunctionType.DoubleClick:
                                KeyData[KeyIndex * 8 + 6] = 0x09;
                                break;
                        }
                        break;

                    case ValriRex.Model.AssignmentType.Multimedia:
                        KeyData[KeyIndex * 8 + 4] = 0x01;

                        KeyData[KeyIndex * 8 + 5] = 0x03;
                        // Codes are PlayPause 1, Stop 2, PreviousTrack 3, NextTrack 4, MuteVolume
                        // 5, VolumeDown 6 and VolumeUp 7. An unlisted value leaves byte 6 at 0.
                        switch (Ass.Multimedia)
                        {
                            case ValriRex.Model.MultimediaType.VolumeUp:
                                KeyData[KeyIndex * 8 + 6] = 0x07;
                                break;

                            case ValriRex.Model.MultimediaType.VolumeDown:
                                KeyData[KeyIndex * 8 + 6] = 0x06;
                                break;

                            case ValriRex.Model.MultimediaType.MuteVolume:
                                KeyData[KeyIndex * 8 + 6] = 0x05;
                                break;

                            case ValriRex.Model.MultimediaType.PlayPause:
                                KeyData[KeyIndex * 8 + 6] = 0x01;
                                break;

                            case ValriRex.Model.MultimediaType.NextTrack:
                                KeyData[KeyIndex * 8 + 6] = 0x04;
                                break;

                            case ValriRex.Model.MultimediaType.PreviousTrack:
                                KeyData[KeyIndex * 8 + 6] = 0x03;
                                break;

                            case ValriRex.Model.MultimediaType.Stop:
                                KeyData[KeyIndex * 8 + 6] = 0x02;
                                break;
                        }
                        break;

                    // Shortcut and macro bindings are both sent as macros; a shortcut is turned
                    // into a generated key sequence below.
                    case ValriRex.Model.AssignmentType.WindowsShortcut:
                    case ValriRex.Model.AssignmentType.Macro:
                        KeyData[KeyIndex * 8 + 4] = 0x02;

                        var Macro = (ValriRex.Model.Macro)null;
                        if (Ass.AssignmentType == ValriRex.Model.AssignmentType.Macro)
                        {
                            // First throws InvalidOperationException if no macro in the preset has
                            // this ID.
                            Macro = Setting.Macros.First((o) => {
                                return o.ID == Ass.MacroID;
                            });
                        }
                        else
                        {
                            // Each shortcut becomes a new macro of key steps 50 ms apart. Actions
                            // 0x0100 and 0x0104 match the Win32 key-down message codes, and the
                            // macro writer gives only those its 0x80 flag. 0x0101 and 0x0105 are
                            // the matching key-up codes. Modifiers go down first and up last, so
                            // LaunchTaskManager (LCtrl, LShift, Escape) takes six steps.
                            Macro = new ValriRex.Model.Macro();

                            if (Ass.AssignmentType == AssignmentType.WindowsShortcut)
                            {
                                switch (Ass.WindowsShortcut)
                                {
                                    case WindowsShortcutType.OpenSystemUtilitySettingMenu:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LWin, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.X, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.X, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LWin, Time = 50 });
                                        break;

                                    case WindowsShortcutType.LaunchTaskManager:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LCtrl, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LShift, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.Escape, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.Escape, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LShift, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LCtrl, Time = 50 });
                                        break;

                                    case WindowsShortcutType.ShowDesktop:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LWin, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.D, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.D, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LWin, Time = 50 });
                                        break;

                                    case WindowsShortcutType.CycleApps:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LWin, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.Tab, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.Tab, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LWin, Time = 50 });
                                        break;

                                    case WindowsShortcutType.SwitchApps:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LAlt, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.Tab, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.Tab, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LAlt, Time = 50 });
                                        break;

                                    case WindowsShortcutType.CloseApps:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LAlt, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.F4, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.F4, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LAlt, Time = 50 });
                                        break;

                                    case WindowsShortcutType.Cut:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LCtrl, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.X, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.X, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LCtrl, Time = 50 });
                                        break;

                                    case WindowsShortcutType.Copy:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LCtrl, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.C, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.C, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LCtrl, Time = 50 });
                                        break;

                                    case WindowsShortcutType.Paste:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LCtrl, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.V, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.V, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LCtrl, Time = 50 });
                                        break;

                                    case WindowsShortcutType.Undo:
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0104, Key = KeyCode.LCtrl, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0100, Key = KeyCode.Z, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0101, Key = KeyCode.Z, Time = 50 });
                                        Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 0x0105, Key = KeyCode.LCtrl, Time = 50 });

                                        break;

                                    // A shortcut with no sequence here leaves Macro null, and the
                                    // check below then switches the key off with 0xFF in byte 4.
                                    default:
                                        Macro = null;
                                        break;
                                }
                            }
                        }

                        if (Macro != null)
                        {
                            Macros.Add(Macro);

                            // Byte 1 is the step count capped at 0x50 (80), the most steps the
                            // macro writer packs; a 100-step macro reports 80.
                            KeyData[KeyIndex * 8 + 1] = (byte)Math.Min(0x50, Macro.Items.Count);
                            KeyData[KeyIndex * 8 + 2] = 0;
                            // Byte 2 is the play mode: 0 for Once or any unlisted mode, 0x02 for
                            // Repeat and 0x03 for HoldRepeat.
                            switch (Macro.PlayMode)
                            {
                                case ValriRex.Model.MacroPlayMode.Repeat:
                                    KeyData[KeyIndex * 8 + 2] = 0x02;
                                    break;

                                case ValriRex.Model.MacroPlayMode.HoldRepeat:
                                    KeyData[KeyIndex * 8 + 2] = 0x03;
                                    break;

                                case ValriRex.Model.MacroPlayMode.Once:
                                    break;
                            }

                            KeyData[KeyIndex * 8 + 3] = 0x01;
                            // Byte 7 is the macro's number, its position in Macros; the third
                            // macro met gets 2.
                            KeyData[KeyIndex * 8 + 7] = (byte)(Macros.Count - 1);
                        }
                        else
                        {
                            KeyData[KeyIndex * 8 + 4] = 0xFF;
                        }
                        break;

                    // Open and Disabled both switch the key off with 0xFF in byte 4.
                    case ValriRex.Model.AssignmentType.Open:
                    case ValriRex.Model.AssignmentType.Disabled:
                        KeyData[KeyIndex * 8 + 4] = 0xFF;
                        break;


                    // Default writes nothing past byte 0, so the record's bytes 1 to 7 stay zero.
                    case ValriRex.Model.AssignmentType.Default:
                        break;
                }

                KeyIndex++;
            }

            // Macros are sent before the key table, one macro command each, numbered by their list
            // position. Only the first 32 are uploaded, as numbers 0 to 31, and each copies this
            // command's ProfileID.
            for (var i = 0; i < Math.Min(Macros.Count, 32); i++)
            {
                new CMDKBAlloyOriginsCoreSetMacro(Macros[i], i)
                {
                    ProfileID = this.ProfileID
                }.Execute(device);
            }

            // The 768-byte table goes out in 13 chunks numbered 1 to 13. Chunks 1 to 12 carry 60
            // bytes each (720 in total) and chunk 13 carries the remaining 48.
            for (byte i = 0; i < 13; i++)
            {
                InitCommand(Buffer, (byte)Command, BoardProfileID, 0);
                Buffer[3] = (byte)(i + 1);
                // Index is reused here as this chunk's byte count: the table length minus what
                // earlier chunks sent, capped at 60.
                Index = KeyData.Length - i * 60;
                if (Index > 60)
                {
                    Index = 60;
                }
                Buffer[4] = (byte)Index;
                Array.Copy(KeyData, i * 60, Buffer, 5, Index);
                device.SetOutputReport(Command, Buffer);

                // A 10 ms pause comes before each reply is read. The reply itself is not checked.
                Thread.Sleep(10);
                device.GetInputReport(Command);
            }
        }
    }

    /// <summary>
    /// Uploads one macro into a numbered macro slot with command 0xB1.
    /// </summary>
    public class CMDKBAlloyOriginsCoreSetMacro : CMDKBAlloyOriginsCoreBase
    {
        public ValriRex.Model.Macro Macro
        {
            get;
            private set;
        }

        public int MacroIndex
        {
            get;
            private set;
        }

        public CMDKBAlloyOriginsCoreSetMacro(ValriRex.Model.Macro macro, int index)
        {
            // Clears the inherited Skip flag, which the profile-switch command sets.
            Skip = false;
            Macro = macro;
            MacroIndex = index;
        }

        public override void Execute(SelviTecDevice device)
        {
            var Command = 0xB1;
            // Holds 0x50 (80) steps × 4 bytes = 320 bytes. Steps past 80 are dropped and unused
            // step records stay zero.
            var Data = new byte[320];

            for (var i = 0; i < Math.Min(0x50, Macro.Items.Count); i++)
            {
                var Item = Macro.Items[i];

                // For a key step, byte 0 is 0x01, with 0x80 added for a key-down action (0x0100 or
                // 0x0104). Byte 1 is the KeyCode enum value cast to a byte, not the slot number
                // from GetKeyCodeIndex.
                if (Item.Type == MacroType.Keyboard)
                {
                    Data[i * 4 + 0] = 0x01;
                    if (Item.Action == 0x0100 || Item.Action == 0x0104)
                    {
                        Data[i * 4 + 0] |= 0x80;
                    }
                    Data[i * 4 + 1] = (byte)Item.Key;
                }

                // For a mouse step, byte 0 is 0x02 plus 0x80 on button down, and byte 1 is a
                // button bit (1 left, 2 right, 4 middle, 0x08 or 0x10 for the two side buttons).
                // The actions are the Win32 mouse message codes: 0x0201/0x0202 left down/up,
                // 0x0204/0x0205 right, 0x0207/0x0208 middle and 0x020B/0x020C side. An unlisted
                // action leaves byte 1 at zero.
                if (Item.Type == MacroType.Mouse)
                {
                    Data[i * 4 + 0] = 0x02;

                    if (Item.Action == 0x0202)
                    {
                        Data[i * 4 + 1] = 0x01;
                    }

                    if (Item.Action == 0x0201)
                    {
                        Data[i * 4 + 0] |= 0x80;
                        Data[i * 4 + 1] = 0x01;
                    }

                    if (Item.Action == 0x0205)
                    {
                        Data[i * 4 + 1] = 0x02;
                    }

                    if (Item.Action == 0x0204)
                    {
                        Data[i * 4 + 0] |= 0x80;
                        Data[i * 4 + 1] = 0x02;
                    }

                    if (Item.Action == 0x0208)
                    {
                        Data[i * 4 + 1] = 0x04;
                    }

                    if (Item.Action == 0x0207)
                    {
                        Data[i * 4 + 0] |= 0x80;
                        Data[i * 4 + 1] = 0x04;
                    }

                    if (Item.Action == 0x020B || Item.Action == 0x020C)
                    {
                        // The high word of Data picks the side button: 0x10000 gives 0x08 and
                        // 0x20000 gives 0x10. If both bits are set, the later check wins with
                        // 0x10.
                        if ((Item.Data & 0x10000) == 0x10000)
                        {
                            Data[i * 4 + 1] = 0x08;
                        }

                        if ((Item.Data & 0x20000) == 0x20000)
                        {
                            Data[i * 4 + 1] = 0x10;
                        }

                        if (Item.Action == 0x020B)
                        {
                            Data[i * 4 + 0] |= 0x80;
                        }
                    }

                    // A wheel step replaces the mouse type with 0x03, always with 0x80 added, and
                    // keeps only the direction from the signed high word of Data. For example,
                    // 0x00780000 gives +120 and byte 1 becomes 0x01, while 0xFF880000 gives -120
                    // and byte 1 becomes 0xFF; a delta of 0 also gives 0xFF.
                    if (Item.Action == 0x020A)
                    {
                        Data[i * 4 + 0] = 0x03;

                        var Delta = (short)((short)((Item.Data >> 16) & 0xFFFF));
                        Data[i * 4 + 0] |= 0x80;

                        if (Delta > 0)
                        {
                            Data[i * 4 + 1] = 0x01;
                        }
                        else
                        {
                            Data[i * 4 + 1] = 0xFF;
                        }
                    }
                }

                // Bytes 2 and 3 hold the delay before the next step. It comes from the next item's
                // Time, or from StandardTiming when UseStandardTiming is set, and is cast to
                // ushort so only the low 16 bits survive. The macro's last item has no successor,
                // so its delay stays 0.
                if ((i + 1) < Macro.Items.Count)
                {
                    var Time = (ushort)(Macro.Items[i + 1].Time);
                    if (Macro.UseStandardTiming)
                    {
                        Time = (ushort)(Macro.StandardTiming);
                    }
                    Utils.ConvertShort2Bytes(Time, Data, i * 4 + 2);
                }
            }

            var Buffer = device.CreateBuffer();
            var Index = 0;

            // The 320 bytes go out in 6 chunks numbered 1 to 6: five of 60 bytes and a last one of
            // 20.
            for (byte Seq = 0; Seq < 6; Seq++)
            {
                InitCommand(Buffer, (byte)Command, BoardProfileID, 0);
                // Byte 2 packs the profile into its top two bits and the macro number into the low
                // six; profile 1 with macro 5 gives 0x40 | 0x05 = 0x45. This replaces whatever
                // InitCommand put in byte 2.
                Buffer[2] = (byte)(BoardProfileID << 6);
                Buffer[2] |= (byte)MacroIndex;
                Index = Data.Length - Seq * 60;
                if (Index > 60)
                {
                    Index = 60;
                }
                Buffer[3] = (byte)(Seq + 1);
                Buffer[4] = (byte)Index;
                Array.Copy(Data, Seq * 60, Buffer, 5, Index);
                device.SetOutputReport(Command, Buffer);

                // Each chunk's reply is read but not inspected. Unlike the key-map upload, there
                // is no pause between chunks.
                device.GetInputReport(Command);
            }
        }
    }
}
