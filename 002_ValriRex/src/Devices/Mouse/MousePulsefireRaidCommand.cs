using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Onboard profile of the Pulsefire Raid: the FPS Pro's layout with 13 32-bit button words.
    /// </summary>
    public class ProfilePulsefireRaid : ProfilePulsefireFPSPro
    {
        public new const int Length = 33 + 13 * 4;

        public ProfilePulsefireRaid() : base(13)
        {
        }
    }

    /// <summary>
    /// Base of the Pulsefire Raid commands (HX feature reports, see HXMouseReports).
    /// </summary>
    public class CMDMSPulsefireRaidBase : HXMouseCommand
    {
        public CMDMSPulsefireRaidBase()
        {
            Skip = true;
            ProfileID = 0;
        }
    }

    /// <summary>
    /// Enables the notification endpoint, which carries the button, DPI and acknowledge reports.
    /// </summary>
    public class HXPulsefireRaidSetEP3 : CMDMSPulsefireRaidBase
    {
        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.SetEP3, 0, 0, new byte[] { 0x01 }, Delay);
        }
    }

    /// <summary>
    /// Switches the mouse to profile ProfileID at LED intensity Intensity.
    /// </summary>
    public class HXPulsefireRaidApplyProfile : CMDMSPulsefireRaidBase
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
    public class HXPulsefireRaidSetProfileData : CMDMSPulsefireRaidBase
    {
        private readonly CMDMSPulsefireRaidSetProfileDataHandler _handler;

        public HXPulsefireRaidSetProfileData(CMDMSPulsefireRaidSetProfileDataHandler handler)
        {
            _handler = handler;
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            var profile = new ProfilePulsefireRaid();
            var macros = new Dictionary<byte, Macro>();
            _handler?.Invoke(profile, macros);

            var image = new byte[ProfilePulsefireRaid.Length];
            profile.ToBuffer(image, 0);
            HXMouseReports.WriteProfile(device, ProfileID, image, macros, Delay);
        }
    }

    /// <summary>
    /// Writes a whole onboard profile: settings and macros from the handler, the frames (6 bytes
    /// per frame, two LEDs) or the trigger fade, and the preset ID. Handler reports 0, 1000, 10000.
    /// </summary>
    public class HXPulsefireRaidSyncProfile : CMDMSPulsefireRaidBase
    {
        private readonly CMDMSPulsefireRaidSetProfileDataHandler _handler;
        private readonly byte[] _rgb;

        public Guid ID { get; set; }
        public byte FrameInterval { get; set; }
        public OnboardTriggerEffect TriggerEffect { get; set; }
        public byte TriggerSpeed { get; set; }
        public ColorItem TriggerColor { get; set; }

        public HXPulsefireRaidSyncProfile(CMDMSPulsefireRaidSetProfileDataHandler handler, byte[] rgb)
        {
            _handler = handler;
            _rgb = rgb;
            Skip = false;
            ResetLighting = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            Handler?.Invoke(this, 0);

            var profile = new ProfilePulsefireRaid();
            var macros = new Dictionary<byte, Macro>();
            _handler?.Invoke(profile, macros);

            var image = new byte[ProfilePulsefireRaid.Length];
            profile.ToBuffer(image, 0);
            HXMouseReports.WriteProfile(device, ProfileID, image, macros, Delay);
            HXMouseReports.WriteLighting(device, HXMouseCommandType.RaidSetLED, ProfileID, _rgb, _rgb.Length / 6,
                FrameInterval, TriggerEffect, TriggerSpeed, TriggerColor, ID, Delay);

            Handler?.Invoke(this, 1000);
            System.Threading.Thread.Sleep(1000);
            Handler?.Invoke(this, 10000);
        }
    }

    /// <summary>
    /// Shows the ColorWheel and ColorLogo colours on the live (AP) profile. A colour not set is off.
    /// </summary>
    public class HXPulsefireRaidSetLED : CMDMSPulsefireRaidBase
    {
        public Color ColorWheel { get; set; }
        public Color ColorLogo { get; set; }

        public HXPulsefireRaidSetLED()
        {
            ColorWheel = Color.FromRGB(0, 0, 0);
            ColorLogo = Color.FromRGB(0, 0, 0);
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            HXMouseReports.Write(device, HXMouseCommandType.RaidSetLED, 0, HXMouseReports.LEDColors,
                new byte[] { ColorWheel.R, ColorWheel.G, ColorWheel.B, ColorLogo.R, ColorLogo.G, ColorLogo.B }, Delay);
        }
    }
}
