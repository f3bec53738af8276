using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Onboard profile of the Pulsefire Surge: LED modes, five DPI stages in steps of 50 with their
    /// enable flags, the report rate and ten 32-bit button words. The DPI colours travel with the
    /// LED buffer (bytes 192..206), not with the profile.
    /// </summary>
    public class ProfilePulsefireSurge
    {
        /// <summary>
        /// Layout: LED mode, logo mode, intensity, stage, report rate at 0..4, DPIs (16-bit) at
        /// 5..14, enable flags at 15..19, button words (little-endian) at 20..59.
        /// </summary>
        public const int Length = 60;

        public byte LEDMode { get; set; }
        public byte LogoLEDMode { get; set; }
        public byte LEDIntensity { get; set; }
        public byte DPIStage { get; set; }
        public byte ReportRate { get; set; }
        public ushort[] DPIs { get; set; }
        public byte[] DPIBans { get; set; }
        public uint[] Buttons { get; set; }

        public ProfilePulsefireSurge()
        {
            DPIs = new ushort[5];
            DPIBans = new byte[5];
            Buttons = new uint[10];
        }

        public void ToBuffer(byte[] buffer, int offset)
        {
            buffer[offset] = LEDMode;
            buffer[offset + 1] = LogoLEDMode;
            buffer[offset + 2] = LEDIntensity;
            buffer[offset + 3] = DPIStage;
            buffer[offset + 4] = ReportRate;
            for (int i = 0; i < DPIs.Length; i++)
                Utils.ConvertShort2Bytes(DPIs[i], buffer, offset + 5 + i * 2);
            Array.Copy(DPIBans, 0, buffer, offset + 15, 5);
            for (int i = 0; i < Buttons.Length; i++)
                Array.Copy(BitConverter.GetBytes(Buttons[i]), 0, buffer, offset + 20 + i * 4, 4);
        }
    }

    /// <summary>
    /// Base of the Pulsefire Surge commands (HX feature reports, see HXMouseReports). Buffer is
    /// the LED image: R of LEDs 0..31 at 0, G at 32, B at 64, the logo at 100..102 and the DPI
    /// colours as R, G and B planes of five at 192, 197 and 202.
    /// </summary>
    public class CMDMSPulsefireSurgeBase : HXMouseCommand
    {
        public const int BufferLength = 207;

        public byte[] Buffer { get; private set; }

        public CMDMSPulsefireSurgeBase()
        {
            Buffer = new byte[BufferLength];
            Skip = true;
            ProfileID = 0;
        }
    }

    /// <summary>
    /// Enables the notification endpoint, which carries the button, DPI and acknowledge reports.
    /// </summary>
    public class HXPulsefireSurgeSetEP3 : CMDMSPulsefireSurgeBase
    {
        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.SetEP3, 0, 0, new byte[] { 0x01 }, Delay);
        }
    }

    /// <summary>
    /// Switches the mouse to profile ProfileID at LED intensity Intensity.
    /// </summary>
    public class HXPulsefireSurgeApplyProfile : CMDMSPulsefireSurgeBase
    {
        public byte Intensity { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.ApplyProfile, ProfileID, 0, new byte[] { Intensity }, Delay);
        }
    }

    /// <summary>
    /// Builds the profile through the device's handler and writes it, with the macros it uses,
    /// into profile ProfileID.
    /// </summary>
    public class HXPulsefireSurgeSetProfileData : CMDMSPulsefireSurgeBase
    {
        private readonly HXPulsefireSurgeSetProfileDataHandler _handler;

        public HXPulsefireSurgeSetProfileData(HXPulsefireSurgeSetProfileDataHandler handler)
        {
            _handler = handler;
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            var profile = new ProfilePulsefireSurge();
            var macros = new Dictionary<byte, Macro>();
            _handler?.Invoke(profile, macros);

            var image = new byte[ProfilePulsefireSurge.Length];
            profile.ToBuffer(image, 0);
            HXMouseReports.WriteProfile(device, ProfileID, image, macros, Delay);
        }
    }

    /// <summary>
    /// Writes a whole onboard profile: settings and macros from the handler, the frames (one LED
    /// image per frame, laid out as Buffer) or the trigger fade, and the preset ID. Handler reports
    /// 0, 1000, 10000.
    /// </summary>
    public class HXPulsefireSurgeSyncProfile : CMDMSPulsefireSurgeBase
    {
        private readonly HXPulsefireSurgeSetProfileDataHandler _handler;
        private readonly byte[][] _rgbs;

        public Guid ID { get; set; }
        public byte FrameInterval { get; set; }
        public OnboardTriggerEffect TriggerEffect { get; set; }
        public byte TriggerSpeed { get; set; }
        public ColorItem TriggerColor { get; set; }

        public HXPulsefireSurgeSyncProfile(HXPulsefireSurgeSetProfileDataHandler handler, byte[][] rgbs)
        {
            _handler = handler;
            _rgbs = rgbs;
            Skip = false;
            ResetLighting = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            Handler?.Invoke(this, 0);

            var profile = new ProfilePulsefireSurge();
            var macros = new Dictionary<byte, Macro>();
            _handler?.Invoke(profile, macros);
            profile.LEDMode = HXMouseReports.SyncedLEDMode;
            profile.LogoLEDMode = HXMouseReports.SyncedLEDMode;

            var image = new byte[ProfilePulsefireSurge.Length];
            profile.ToBuffer(image, 0);
            HXMouseReports.WriteProfile(device, ProfileID, image, macros, Delay);

            int frameLength = _rgbs.Length > 0 ? _rgbs[0].Length : 0;
            var frames = new byte[_rgbs.Length * frameLength];
            for (int i = 0; i < _rgbs.Length; i++)
                Array.Copy(_rgbs[i], 0, frames, i * frameLength, frameLength);
            HXMouseReports.WriteLighting(device, HXMouseCommandType.SetLED, ProfileID, frames, _rgbs.Length,
                FrameInterval, TriggerEffect, TriggerSpeed, TriggerColor, ID, Delay);

            Handler?.Invoke(this, 1000);
            System.Threading.Thread.Sleep(1000);
            Handler?.Invoke(this, 10000);
        }
    }

    /// <summary>
    /// Shows Buffer on the live (AP) profile.
    /// </summary>
    public class HXPulsefireSurgeSetAPLED : CMDMSPulsefireSurgeBase
    {
        public HXPulsefireSurgeSetAPLED()
        {
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.SetLED, 0, HXMouseReports.LEDColors, Buffer, Delay);
        }
    }

    /// <summary>
    /// Writes Buffer (here mostly the DPI colours) into profile ProfileID.
    /// </summary>
    public class HXPulsefireSurgeSetLED : CMDMSPulsefireSurgeBase
    {
        public HXPulsefireSurgeSetLED()
        {
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.SetLED, ProfileID, HXMouseReports.LEDColors, Buffer, Delay);
        }
    }
}
