using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Model;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Onboard profile of the Pulsefire Core: five DPI stages given as device keys (see DPIMaps),
    /// their colours and enable flags, the report rate and ten 32-bit button words.
    /// </summary>
    public class ProfilePulsefireCore
    {
        /// <summary>
        /// Layout: intensity, stage, logo mode, report rate at 0..3, DPI keys at 4..8, enable flags
        /// at 9..13, colours at 14..28, button words (little-endian) at 29..68.
        /// </summary>
        public const int Length = 69;

        public byte LEDIntensity { get; set; }
        public byte DPIStage { get; set; }
        public byte LogoLEDMode { get; set; }
        public byte ReportRate { get; set; }
        public byte[] DPIs { get; set; }
        public byte[] DPIBans { get; set; }
        public Color[] DPIColors { get; set; }
        public uint[] Buttons { get; set; }

        public ProfilePulsefireCore()
        {
            DPIs = new byte[5];
            DPIBans = new byte[5];
            DPIColors = new Color[5];
            for (int i = 0; i < DPIColors.Length; i++)
                DPIColors[i] = Color.FromRGB(0, 0, 0);
            Buttons = new uint[10];
        }

        public void LoadBuffer(byte[] buffer, int offset)
        {
            LEDIntensity = buffer[offset];
            DPIStage = buffer[offset + 1];
            LogoLEDMode = buffer[offset + 2];
            ReportRate = buffer[offset + 3];
            Array.Copy(buffer, offset + 4, DPIs, 0, 5);
            Array.Copy(buffer, offset + 9, DPIBans, 0, 5);
            for (int i = 0; i < DPIColors.Length; i++)
                DPIColors[i] = Color.FromRGB(buffer[offset + 14 + i * 3], buffer[offset + 15 + i * 3], buffer[offset + 16 + i * 3]);
            for (int i = 0; i < Buttons.Length; i++)
                Buttons[i] = (uint)Utils.BytesToInt(buffer, offset + 29 + i * 4);
        }

        public void ToBuffer(byte[] buffer, int offset)
        {
            buffer[offset] = LEDIntensity;
            buffer[offset + 1] = DPIStage;
            buffer[offset + 2] = LogoLEDMode;
            buffer[offset + 3] = ReportRate;
            Array.Copy(DPIs, 0, buffer, offset + 4, 5);
            Array.Copy(DPIBans, 0, buffer, offset + 9, 5);
            for (int i = 0; i < DPIColors.Length; i++)
            {
                buffer[offset + 14 + i * 3] = DPIColors[i].R;
                buffer[offset + 15 + i * 3] = DPIColors[i].G;
                buffer[offset + 16 + i * 3] = DPIColors[i].B;
            }
            for (int i = 0; i < Buttons.Length; i++)
                Array.Copy(BitConverter.GetBytes(Buttons[i]), 0, buffer, offset + 29 + i * 4, 4);
        }
    }

    /// <summary>
    /// Base of the Pulsefire Core commands (HX feature reports, see HXMouseReports).
    /// </summary>
    public class CMDMSPulsefireCoreBase : HXMouseCommand
    {
        public CMDMSPulsefireCoreBase()
        {
            Skip = true;
            ProfileID = 0;
        }
    }

    /// <summary>
    /// Enables the notification endpoint, which carries the button, DPI and acknowledge reports.
    /// </summary>
    public class CMDMSPulsefireCoreSetEP3 : CMDMSPulsefireCoreBase
    {
        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.SetEP3, 0, 0, new byte[] { 0x01 }, Delay);
        }
    }

    /// <summary>
    /// Reads the device information; its first byte is the colour skin.
    /// </summary>
    public class CMDMSPulsefireCoreColorInfo : CMDMSPulsefireCoreBase
    {
        public ColorSkins ColorSkin { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            var data = HXMouseReports.Read(device, HXMouseCommandType.GetProfileData, 0, HXMouseReports.DeviceInfo, 1, Delay);
            if (data != null)
            {
                ColorSkin = (ColorSkins)data[0];
            }
        }
    }

    /// <summary>
    /// Reads the onboard profile ProfileID into Profile. Without an answer Profile stays empty.
    /// </summary>
    public class CMDMSPulsefireCoreGetProfileData : CMDMSPulsefireCoreBase
    {
        public ProfilePulsefireCore Profile { get; private set; }

        public CMDMSPulsefireCoreGetProfileData()
        {
            Profile = new ProfilePulsefireCore();
        }

        public override void Execute(SelviTecDevice device)
        {
            var data = HXMouseReports.Read(device, HXMouseCommandType.GetProfileData, ProfileID, HXMouseReports.ProfileData, ProfilePulsefireCore.Length, Delay);
            if (data != null)
            {
                Profile.LoadBuffer(data, 0);
            }
        }
    }

    /// <summary>
    /// Reads the ID of the preset that profile ProfileID was synced from.
    /// </summary>
    public class CMDMSPulsefireCoreGetSyncedProfileInfo : CMDMSPulsefireCoreBase
    {
        public Guid PresetID { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            var data = HXMouseReports.Read(device, HXMouseCommandType.GetProfileData, ProfileID, HXMouseReports.PresetID, 16, Delay);
            if (data != null)
            {
                PresetID = new Guid(data);
            }
        }
    }

    /// <summary>
    /// Switches the mouse to profile ProfileID at LED intensity Intensity.
    /// </summary>
    public class CMDMSPulsefireCoreApplyProfile : CMDMSPulsefireCoreBase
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
    public class CMDMSPulsefireCoreSetProfileData : CMDMSPulsefireCoreBase
    {
        private readonly CMDMSPulsefireCoreSetProfileDataHandler _handler;

        public CMDMSPulsefireCoreSetProfileData(CMDMSPulsefireCoreSetProfileDataHandler handler)
        {
            _handler = handler;
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            var profile = new ProfilePulsefireCore();
            var macros = new Dictionary<byte, Macro>();
            _handler?.Invoke(profile, macros);

            var image = new byte[ProfilePulsefireCore.Length];
            profile.ToBuffer(image, 0);
            HXMouseReports.WriteProfile(device, ProfileID, image, macros, Delay);
        }
    }

    /// <summary>
    /// Writes a whole onboard profile: settings and macros from the handler, the logo frames (3
    /// bytes per frame) or the trigger fade, and the preset ID. Handler reports 0, 1000, 10000.
    /// </summary>
    public class CMDMSPulsefireCoreSyncProfile : CMDMSPulsefireCoreBase
    {
        private readonly CMDMSPulsefireCoreSetProfileDataHandler _handler;
        private readonly byte[] _rgb;

        public Guid ID { get; set; }
        public byte FrameInterval { get; set; }
        public OnboardTriggerEffect TriggerEffect { get; set; }
        public byte TriggerSpeed { get; set; }
        public ColorItem TriggerColor { get; set; }

        public CMDMSPulsefireCoreSyncProfile(CMDMSPulsefireCoreSetProfileDataHandler handler, byte[] rgb)
        {
            _handler = handler;
            _rgb = rgb;
            Skip = false;
            ResetLighting = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            Handler?.Invoke(this, 0);

            var profile = new ProfilePulsefireCore();
            var macros = new Dictionary<byte, Macro>();
            _handler?.Invoke(profile, macros);
            profile.LogoLEDMode = HXMouseReports.SyncedLEDMode;

            var image = new byte[ProfilePulsefireCore.Length];
            profile.ToBuffer(image, 0);
            HXMouseReports.WriteProfile(device, ProfileID, image, macros, Delay);
            HXMouseReports.WriteLighting(device, HXMouseCommandType.SetLED, ProfileID, _rgb, _rgb.Length / 3,
                FrameInterval, TriggerEffect, TriggerSpeed, TriggerColor, ID, Delay);

            Handler?.Invoke(this, 1000);
            System.Threading.Thread.Sleep(1000);
            Handler?.Invoke(this, 10000);
        }
    }

    /// <summary>
    /// Shows LogoColor on the live (AP) profile. Without a colour the logo is off.
    /// </summary>
    public class CMDMSPulsefireCoreSetAPLED : CMDMSPulsefireCoreBase
    {
        public Color LogoColor { get; set; }

        public CMDMSPulsefireCoreSetAPLED()
        {
            LogoColor = Color.FromRGB(0, 0, 0);
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.SetLED, 0, HXMouseReports.LEDColors,
                new byte[] { LogoColor.R, LogoColor.G, LogoColor.B }, Delay);
        }
    }
}
