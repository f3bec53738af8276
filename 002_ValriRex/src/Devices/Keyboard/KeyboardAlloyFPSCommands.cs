using ValriRex.Common;
using ValriRex.Model;
using System;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Alloy FPS speaks the Alloy Elite protocol (see AlloyEliteCommandType). Each FPS command
    /// carries the members KeyboardAlloyFPS sets and runs its Alloy Elite twin on the device.
    /// </summary>
    public abstract class HXAlloyFPSCommandBase : HXCommandBase
    {
    }

    /// <summary>
    /// The Alloy Elite profile image; Alloy FPS stores the same fields.
    /// </summary>
    public class HXAlloyFPSProfileInfo : ProfileAlloyElite
    {
    }

    /// <summary>
    /// Three 144-byte planes, R, G and B; Alloy FPS has no special plane.
    /// </summary>
    public sealed class CMDAlloyFPSSetAPLED : HXAlloyFPSCommandBase
    {
        public byte[] ColorR { get; set; }
        public byte[] ColorG { get; set; }
        public byte[] ColorB { get; set; }

        public CMDAlloyFPSSetAPLED()
        {
            ColorR = new byte[144];
            ColorG = new byte[144];
            ColorB = new byte[144];
        }

        public override void Execute(SelviTecDevice device)
        {
            new CMDAlloyEliteSetAPLED
            {
                ProfileID = ProfileID,
                Delay = Delay,
                ColorR = ColorR,
                ColorG = ColorG,
                ColorB = ColorB,
                ColorSpecial = null,
            }.Execute(device);
        }
    }

    public sealed class CMDAlloyFPSSetLEDOff : HXAlloyFPSCommandBase
    {
        public bool On { get; private set; }

        public CMDAlloyFPSSetLEDOff(bool on)
        {
            On = on;
        }

        public override void Execute(SelviTecDevice device)
        {
            new CMDAlloyEliteSetLEDOff(On) { ProfileID = ProfileID }.Execute(device);
        }
    }

    public sealed class CMDAlloyFPSSetKeyMacro : HXAlloyFPSCommandBase
    {
        public int KeyNumber { get; set; }
        public int MacroNumber { get; set; }
        public byte Repeat { get; set; }
        public ushort PlayTimes { get; set; }
        public Macro Macro { get; set; }

        /// <summary>
        /// Targets profile 3 unless ProfileID is set, and Repeat starts at 1.
        /// </summary>
        public CMDAlloyFPSSetKeyMacro()
        {
            ProfileID = 3;
            Repeat = 1;
        }

        public override void Execute(SelviTecDevice device)
        {
            new CMDAlloyEliteSetKeyMacro
            {
                ProfileID = ProfileID,
                KeyNumber = KeyNumber,
                MacroNumber = MacroNumber,
                Repeat = Repeat,
                PlayTimes = PlayTimes,
                Macro = Macro,
            }.Execute(device);
        }
    }

    public sealed class CMDAlloyFPSSetKeyMatrix : HXAlloyFPSCommandBase
    {
        public byte[] Normal { get; set; }
        public byte[] GameMode { get; set; }

        public CMDAlloyFPSSetKeyMatrix()
        {
            ProfileID = 3;
        }

        public override void Execute(SelviTecDevice device)
        {
            new CMDAlloyEliteSetKeyMatrix
            {
                ProfileID = ProfileID,
                Delay = Delay,
                Normal = Normal,
                GameMode = GameMode,
            }.Execute(device);
        }
    }

    public sealed class CMDAlloyFPSSetCurrentProfile : HXAlloyFPSCommandBase
    {
        public bool EP3Enabled { get; set; }
        public byte Intensity { get; set; }

        /// <summary>
        /// Targets profile 3 unless ProfileID is set, and Intensity starts at 100.
        /// </summary>
        public CMDAlloyFPSSetCurrentProfile()
        {
            ProfileID = 3;
            Intensity = 100;
        }

        public override void Execute(SelviTecDevice device)
        {
            new CMDAlloyEliteSetCurrentProfile
            {
                ProfileID = ProfileID,
                EP3Enabled = EP3Enabled,
                Intensity = Intensity,
            }.Execute(device);
        }
    }

    /// <summary>
    /// Run directly by InitDevice. Layout105 follows the keyboard-layout reply (byte 6 == 1).
    /// </summary>
    public sealed class HXAlloyFPSGetCurrentProfile : HXAlloyFPSCommandBase
    {
        public bool Layout105 { get; private set; }

        /// <summary>
        /// Sends only the keyboard-layout query. No profile data is read here.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var cmd = new CMDAlloyEliteGetKeyboardLayout();
            cmd.Execute(device);
            Layout105 = cmd.Is105;
        }
    }

    /// <summary>
    /// Reads the stored profile, lets the handler fill it, sets the reactive (sleep) layer from
    /// TriggerEffect, TriggerSpeed and TriggerColor, and writes it back with byte 1 0x02, like
    /// CMDAlloyEliteSetProfileInfo.
    /// </summary>
    public sealed class HXAlloyFPSSetProfileInfo : HXAlloyFPSCommandBase
    {
        readonly HXAlloyFPSInitProfileHandler _setProfileDataHandler;

        public OnboardTriggerEffect TriggerEffect { get; set; }
        public byte TriggerSpeed { get; set; }
        public ColorItem TriggerColor { get; set; }

        public HXAlloyFPSSetProfileInfo(HXAlloyFPSInitProfileHandler handler)
        {
            ProfileID = 3;
            _setProfileDataHandler = handler;
        }

        public override void Execute(SelviTecDevice device)
        {
            // The stored image is read and copied into an HXAlloyFPSProfileInfo. Fields that
            // neither the handler nor this method set are written back as stored.
            var getInfo = new CMDAlloyEliteGetProfileInfo { ProfileID = ProfileID };
            getInfo.Execute(device);
            var profile = new HXAlloyFPSProfileInfo();
            profile.LoadBuffer(getInfo.Profile.ToBytes());

            if (_setProfileDataHandler != null)
            {
                _setProfileDataHandler(profile);
            }

            // The sleep LED modes of the Elite image: 3 fade, 4 explosion, 5 flame, 0xFF none.
            byte ledModeSleep = 0xFF;
            switch (TriggerEffect)
            {
                case OnboardTriggerEffect.Fade:
                    ledModeSleep = 3;
                    break;
                case OnboardTriggerEffect.Explosion:
                    ledModeSleep = 4;
                    break;
                case OnboardTriggerEffect.SelviTecFlame:
                    ledModeSleep = 5;
                    break;
            }

            for (int i = 0; i < profile.SleepLedMode.Length; i++)
            {
                profile.SleepLedMode[i] = ledModeSleep;
                // Speeds are written only for an effect. With 0xFF the stored speeds stay.
                if (ledModeSleep != 0xFF)
                {
                    profile.SleepSpeed[i] = TriggerSpeed;
                }
            }

            // With no effect or no colour, the sleep modes and colours stay as read.
            if (ledModeSleep != 0xFF && TriggerColor != null)
            {
                for (int i = 0; i < profile.SleepMode.Length; i++)
                {
                    // Random sets mode 2 and keeps the stored colours.
                    if (TriggerColor.IsRandom)
                    {
                        profile.SleepMode[i] = 2;
                        continue;
                    }
                    switch (TriggerColor.Type)
                    {
                        case ColorType.Solid:
                            profile.SleepMode[i] = 0;
                            profile.SleepColors[i] = TriggerColor.GetSolidColor();
                            break;
                        case ColorType.Gradiential:
                            // Gradient sets mode 3 only. The colours stay as stored.
                            profile.SleepMode[i] = 3;
                            break;
                        case ColorType.TwoSolid:
                            profile.SleepMode[i] = 1;
                            // The two colours alternate by slot: even slots take Colors[0], odd
                            // slots take Colors[1]. Other colour types leave the slot as read.
                            profile.SleepColors[i] = TriggerColor.Colors[i % 2].Color;
                            break;
                    }
                }
            }

            byte[] buffer = device.CreateBuffer();
            // Byte 1 is the write code and byte 2 the profile. The image starts at byte 8 and has
            // to fit in the buffer from CreateBuffer.
            buffer[1] = 0x02;
            buffer[2] = ProfileID;
            byte[] profileData = profile.ToBytes();
            Array.Copy(profileData, 0, buffer, 8, profileData.Length);

            // The ack is requested before the report goes out and awaited after it.
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
        }
    }

    /// <summary>
    /// Uploads frames laid out as colors[frame][plane][144 bytes] with the preset ID, as
    /// CMDKBAlloyEliteSyncProfile does. Progress goes to Handler in thousandths: 0 before, 1000 after.
    /// </summary>
    public sealed class HXAlloyFPSSyncProfile : HXAlloyFPSCommandBase
    {
        readonly byte[][][] _colors;

        public byte FrameInterval { get; set; }
        public Guid ID { get; set; }

        public HXAlloyFPSSyncProfile(byte[][][] rgb)
        {
            _colors = rgb;
        }

        public override void Execute(SelviTecDevice device)
        {
            // Only 0 and 1000 are reported. The inner sync reports no progress through this
            // handler.
            Handler?.Invoke(this, 0);
            new CMDKBAlloyEliteSyncProfile(_colors)
            {
                ProfileID = ProfileID,
                FrameInterval = FrameInterval,
                ID = ID,
            }.Execute(device);
            Handler?.Invoke(this, 1000);
        }
    }
}
