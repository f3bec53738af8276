using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Onboard profile of the Pulsefire FPS Pro: five DPI stages in steps of 50 with their colours
    /// and enable flags, the report rate and 10 32-bit button words.
    /// </summary>
    public class ProfilePulsefireFPSPro
    {
        /// <summary>
        /// Layout: intensity, stage, report rate at 0..2, DPIs (16-bit) at 3..12, enable flags at
        /// 13..17, colours at 18..32, button words (little-endian) from 33 on.
        /// </summary>
        public const int Length = 33 + 10 * 4;

        public byte LEDIntensity { get; set; }
        public byte DPIStage { get; set; }
        public byte ReportRate { get; set; }
        public ushort[] DPIs { get; set; }
        public byte[] DPIBans { get; set; }
        public Color[] DPIColors { get; set; }
        public uint[] Buttons { get; set; }

        public ProfilePulsefireFPSPro() : this(10)
        {
        }

        protected ProfilePulsefireFPSPro(int buttons)
        {
            DPIs = new ushort[5];
            DPIBans = new byte[5];
            DPIColors = new Color[5];
            for (int i = 0; i < DPIColors.Length; i++)
                DPIColors[i] = Color.FromRGB(0, 0, 0);
            Buttons = new uint[buttons];
        }

        public void ToBuffer(byte[] buffer, int offset)
        {
            buffer[offset] = LEDIntensity;
            buffer[offset + 1] = DPIStage;
            buffer[offset + 2] = ReportRate;
            for (int i = 0; i < DPIs.Length; i++)
                Utils.ConvertShort2Bytes(DPIs[i], buffer, offset + 3 + i * 2);
            Array.Copy(DPIBans, 0, buffer, offset + 13, 5);
            for (int i = 0; i < DPIColors.Length; i++)
            {
                buffer[offset + 18 + i * 3] = DPIColors[i].R;
                buffer[offset + 19 + i * 3] = DPIColors[i].G;
                buffer[offset + 20 + i * 3] = DPIColors[i].B;
            }
            for (int i = 0; i < Buttons.Length; i++)
                Array.Copy(BitConverter.GetBytes(Buttons[i]), 0, buffer, offset + 33 + i * 4, 4);
        }
    }

    /// <summary>
    /// Base of the Pulsefire FPS Pro commands (HX feature reports, see HXMouseReports).
    /// </summary>
    public class CMDMSPulsefireFPSProBase : HXMouseCommand
    {
        public CMDMSPulsefireFPSProBase()
        {
            Skip = true;
            ProfileID = 0;
        }
    }

    /// <summary>
    /// Enables the notification endpoint, which carries the button, DPI and acknowledge reports.
    /// </summary>
    public class CMDMSPulsefireFPSProSetEP3 : CMDMSPulsefireFPSProBase
    {
        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.SetEP3, 0, 0, new byte[] { 0x01 }, Delay);
        }
    }

    /// <summary>
    /// Switches the mouse to profile ProfileID at LED intensity Intensity.
    /// </summary>
    public class CMDMSPulsefireFPSProApplyProfile : CMDMSPulsefireFPSProBase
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
    public class CMDMSPulsefireFPSProSetProfileData : CMDMSPulsefireFPSProBase
    {
        private readonly CMDMSPulsefireFPSProSetProfileDataHandler _handler;

        public CMDMSPulsefireFPSProSetProfileData(CMDMSPulsefireFPSProSetProfileDataHandler handler)
        {
            _handler = handler;
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            var profile = new ProfilePulsefireFPSPro();
            var macros = new Dictionary<byte, Macro>();
            _handler?.Invoke(profile, macros);

            var image = new byte[ProfilePulsefireFPSPro.Length];
            profile.ToBuffer(image, 0);
            HXMouseReports.WriteProfile(device, ProfileID, image, macros, Delay);
        }
    }

    /// <summary>
    /// Writes a whole onboard profile: settings and macros from the handler, the frames (6 bytes
    /// per frame, two LEDs) or the trigger fade, and the preset ID. Handler reports 0, 1000, 10000.
    /// </summary>
    public class CMDMSPulsefireFPSProSyncProfile : CMDMSPulsefireFPSProBase
    {
        private readonly CMDMSPulsefireFPSProSetProfileDataHandler _handler;
        private readonly byte[] _rgb;

        public Guid ID { get; set; }
        public byte FrameInterval { get; set; }
        public OnboardTriggerEffect TriggerEffect { get; set; }
        public byte TriggerSpeed { get; set; }
        public ColorItem TriggerColor { get; set; }

        public CMDMSPulsefireFPSProSyncProfile(CMDMSPulsefireFPSProSetProfileDataHandler handler, byte[] rgb)
        {
            _handler = handler;
            _rgb = rgb;
            Skip = false;
            ResetLighting = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            Handler?.Invoke(this, 0);

            var profile = new ProfilePulsefireFPSPro();
            var macros = new Dictionary<byte, Macro>();
            _handler?.Invoke(profile, macros);

            var image = new byte[ProfilePulsefireFPSPro.Length];
            profile.ToBuffer(image, 0);
            HXMouseReports.WriteProfile(device, ProfileID, image, macros, Delay);
            HXMouseReports.WriteLighting(device, HXMouseCommandType.SetLED, ProfileID, _rgb, _rgb.Length / 6,
                FrameInterval, TriggerEffect, TriggerSpeed, TriggerColor, ID, Delay);

            Handler?.Invoke(this, 1000);
            System.Threading.Thread.Sleep(1000);
            Handler?.Invoke(this, 10000);
        }
    }

    /// <summary>
    /// Shows the LogoColor and ScrollColor colours on the live (AP) profile. A colour not set is off.
    /// </summary>
    public class CMDMSPulsefireFPSProShowLighting : CMDMSPulsefireFPSProBase
    {
        public Color LogoColor { get; set; }
        public Color ScrollColor { get; set; }

        public CMDMSPulsefireFPSProShowLighting()
        {
            LogoColor = Color.FromRGB(0, 0, 0);
            ScrollColor = Color.FromRGB(0, 0, 0);
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.SetLED, 0, HXMouseReports.LEDColors,
                new byte[] { LogoColor.R, LogoColor.G, LogoColor.B, ScrollColor.R, ScrollColor.G, ScrollColor.B }, Delay);
        }
    }
}
