using ValriRex.Common.Monitors.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Devices.Monitors
{
    /// <summary>
    /// HX Armada 25 and 27. Brightness, contrast, color preset, RGB gains and factory reset use the
    /// standard MCCS codes; the gaming settings use the vendor codes below (MCCS range E0-FF).
    /// </summary>
    public class HXArmada : SelviTecMonitorBase
    {
        const byte VCP_FACTORY_RESET = 0x04;
        const byte VCP_BRIGHTNESS = 0x10;
        const byte VCP_CONTRAST = 0x12;
        internal const byte VCP_COLOR_PRESET = 0x14;
        internal const byte VCP_RED_GAIN = 0x16;
        internal const byte VCP_GREEN_GAIN = 0x18;
        internal const byte VCP_BLUE_GAIN = 0x1A;

        /// <summary>
        /// Vendor codes are read and written only through GetVendorVCP and SetVendorVCP, which
        /// unlock the page first.
        /// </summary>
        const byte VCP_RESPONSE_TIME = 0xE0;
        const byte VCP_FREESYNC = 0xE1;
        const byte VCP_FPS_ENABLE = 0xE2;
        const byte VCP_FPS_COLOR = 0xE3;
        const byte VCP_FPS_LOCATION = 0xE4;
        const byte VCP_CROSSHAIR_ENABLE = 0xE5;
        /// <summary>
        /// One bit per CrosshairConfigure member, bit n for the member numbered n.
        /// </summary>
        const byte VCP_CROSSHAIR_SHAPES = 0xE6;
        const byte VCP_CROSSHAIR_COLOR = 0xE7;
        const byte VCP_CROSSHAIR_X = 0xE8;
        const byte VCP_CROSSHAIR_Y = 0xE9;
        const byte VCP_FPS_RESET = 0xEA;
        const byte VCP_CROSSHAIR_RESET = 0xEB;
        /// <summary>
        /// The vendor page is locked; writing this value to VCP_PASSWORD opens it for the next
        /// access.
        /// </summary>
        internal const byte VCP_PASSWORD = 0xF0;
        /// <summary>
        /// Sent to VCP_PASSWORD before every vendor read or write.
        /// </summary>
        internal const uint PASSWORD = 0x4858;

        public HXArmada(PhysicalMonitorInfo physicalMonitorInfo) : base(physicalMonitorInfo)
        {
        }

        protected override OsdConfig ReadOsdData()
        {
            // Brightness doubles as the availability probe: if it cannot be read, no OSD data is
            // returned at all rather than a partial set.
            var brightness = GetVCP(VCP_BRIGHTNESS);
            if (brightness == null)
            {
                return null;
            }

            // Vendor settings and the colour mode are passed as callbacks, and each vendor read
            // costs an unlock write plus the read. The colour callbacks fall back to the given
            // default with a maximum of 255, so the strategy never gets null.
            return new OsdConfig.Builder()
                .SetBrightness(brightness)
                .SetContrast(GetVCP(VCP_CONTRAST))
                .SetResponseTime(() => GetVendorVCP(VCP_RESPONSE_TIME))
                .SetAMDFreeSync(() => ToBool(GetVendorVCP(VCP_FREESYNC)))
                .SetColorModeInfo(() => new HXArmadaColorStrategy().GetColorModeInfo(
                    (code, value) => GetVCP((byte)code) ?? new OsdValue(value, 255),
                    (code, value, isPassword) => (isPassword ? GetVendorVCP((byte)code) : GetVCP((byte)code)) ?? new OsdValue(value, 255)))
                .SetFpsData(() => new FpsConfig
                {
                    IsEnable = ToBool(GetVendorVCP(VCP_FPS_ENABLE)),
                    Color = (FontColors?)GetVendorVCP(VCP_FPS_COLOR)?.CurrentValue,
                    Locations = (FpsLocation?)GetVendorVCP(VCP_FPS_LOCATION)?.CurrentValue
                })
                .SetCrosshairData(() => ReadCrosshair())
                .Build();
        }

        private CrosshairConfig ReadCrosshair()
        {
            // An unreadable shapes value counts as 0 and turns every shape off. Shapes 0x05 turns
            // on the members numbered 0 and 2.
            var shapes = GetVendorVCP(VCP_CROSSHAIR_SHAPES)?.CurrentValue ?? 0;
            return new CrosshairConfig
            {
                IsEnable = ToBool(GetVendorVCP(VCP_CROSSHAIR_ENABLE)),
                Configures = Enum.GetValues(typeof(CrosshairConfigure)).Cast<CrosshairConfigure>()
                    .ToDictionary(c => c, c => (shapes & (1u << (int)c)) != 0),
                Color = (FontColors?)GetVendorVCP(VCP_CROSSHAIR_COLOR)?.CurrentValue,
                XAxis = GetVendorVCP(VCP_CROSSHAIR_X)?.CurrentValue,
                YAxis = GetVendorVCP(VCP_CROSSHAIR_Y)?.CurrentValue
            };
        }

        protected override void WriteOsdData(OsdConfig update)
        {
            if (update.Brightness != null)
                SetVCP(VCP_BRIGHTNESS, update.Brightness.CurrentValue);
            if (update.Contrast != null)
                SetVCP(VCP_CONTRAST, update.Contrast.CurrentValue);
            if (update.ResponseTime != null)
                SetVendorVCP(VCP_RESPONSE_TIME, update.ResponseTime.CurrentValue);
            if (update.AMDFreeSyncPremium != null)
                SetVendorVCP(VCP_FREESYNC, update.AMDFreeSyncPremium.Value ? 1u : 0u);
            if (update.ColorModeInfo != null)
            {
                // The indexer throws for a mode outside PresetValues, and SupportModes offers only
                // those modes.
                if (update.ColorModeInfo.Mode != null)
                    SetVCP(VCP_COLOR_PRESET, HXArmadaColorStrategy.PresetValues[update.ColorModeInfo.Mode.Value]);
                var rgb = update.ColorModeInfo.CustomRgbValue;
                if (rgb?.R != null)
                    SetVCP(VCP_RED_GAIN, rgb.R.CurrentValue);
                if (rgb?.G != null)
                    SetVCP(VCP_GREEN_GAIN, rgb.G.CurrentValue);
                if (rgb?.B != null)
                    SetVCP(VCP_BLUE_GAIN, rgb.B.CurrentValue);
            }
            if (update.FPS != null)
            {
                if (update.FPS.IsEnable != null)
                    SetVendorVCP(VCP_FPS_ENABLE, update.FPS.IsEnable.Value ? 1u : 0u);
                if (update.FPS.Color != null)
                    SetVendorVCP(VCP_FPS_COLOR, (uint)update.FPS.Color.Value);
                if (update.FPS.Locations != null)
                    SetVendorVCP(VCP_FPS_LOCATION, (uint)update.FPS.Locations.Value);
            }
            if (update.Crosshair != null)
            {
                if (update.Crosshair.IsEnable != null)
                    SetVendorVCP(VCP_CROSSHAIR_ENABLE, update.Crosshair.IsEnable.Value ? 1u : 0u);
                // Written only with the same number of shapes as the monitor has.
                if (update.Crosshair.Configures != null && OsdData.Crosshair?.Configures != null
                    && update.Crosshair.Configures.Count == OsdData.Crosshair.Configures.Count)
                {
                    // The mask is rebuilt from scratch, so shapes set to false are cleared: {0:
                    // true, 1: false, 2: true} writes 0x05.
                    uint shapes = 0;
                    foreach (var shape in update.Crosshair.Configures.Where(c => c.Value))
                        shapes |= 1u << (int)shape.Key;
                    SetVendorVCP(VCP_CROSSHAIR_SHAPES, shapes);
                }
                if (update.Crosshair.Color != null)
                    SetVendorVCP(VCP_CROSSHAIR_COLOR, (uint)update.Crosshair.Color.Value);
                if (update.Crosshair.XAxis != null)
                    SetVendorVCP(VCP_CROSSHAIR_X, update.Crosshair.XAxis.Value);
                if (update.Crosshair.YAxis != null)
                    SetVendorVCP(VCP_CROSSHAIR_Y, update.Crosshair.YAxis.Value);
            }
        }

        protected override void WriteOsdReset(OsdReset reset)
        {
            // Writing 1 starts each reset. The three are independent and can all be sent in one
            // call.
            if (reset.Factory)
                SetVCP(VCP_FACTORY_RESET, 1);
            if (reset.FPS)
                SetVendorVCP(VCP_FPS_RESET, 1);
            if (reset.Crosshair)
                SetVendorVCP(VCP_CROSSHAIR_RESET, 1);
        }

        private OsdValue GetVendorVCP(byte code)
        {
            // If the unlock write fails, the read is skipped and null is returned, so the setting
            // reads as unknown.
            return SetVCP(VCP_PASSWORD, PASSWORD) ? GetVCP(code) : null;
        }

        private void SetVendorVCP(byte code, uint value)
        {
            // A failed unlock drops the write without any error to the caller.
            if (SetVCP(VCP_PASSWORD, PASSWORD))
            {
                SetVCP(code, value);
            }
        }

        private static bool? ToBool(OsdValue value)
        {
            // An unread value stays null rather than counting as off.
            return value == null ? (bool?)null : value.CurrentValue != 0;
        }
    }

    /// <summary>
    /// Color preset (MCCS 0x14) of the HX Armada. The standard presets use their MCCS values;
    /// Gaming, Cinema and Vivid are vendor values.
    /// </summary>
    class HXArmadaColorStrategy : IColorStrategy
    {
        /// <summary>
        /// Used both ways: mode to value on write, value to mode on read. Values must stay unique,
        /// or a read returns the first mode with that value.
        /// </summary>
        internal static readonly Dictionary<ModeConfigs, uint> PresetValues = new Dictionary<ModeConfigs, uint>
        {
            { ModeConfigs.OsdGaming, 0x10 },
            { ModeConfigs.OsdStandard, 0x01 },
            { ModeConfigs.OsdWarm, 0x04 },
            { ModeConfigs.OsdCool, 0x08 },
            { ModeConfigs.OsdCinema, 0x11 },
            { ModeConfigs.OsdNative, 0x02 },
            { ModeConfigs.OsdVivid, 0x12 },
            { ModeConfigs.OsdCustomRGB, 0x0B },
        };

        /// <summary>
        /// The preset is read from the standard code; a value outside the table leaves Mode null.
        /// The gains fall back to the middle of their range.
        /// </summary>
        public ColorModeConfig GetColorModeInfo(Func<uint, uint, OsdValue> getCustomVCPCommands,
            Func<uint, uint, bool, OsdValue> getVCPCommands)
        {
            // Read from the standard code, with isPassword false. If the read fails the fallback
            // is the Standard value, so Mode comes out as OsdStandard.
            var preset = getVCPCommands(HXArmada.VCP_COLOR_PRESET, PresetValues[ModeConfigs.OsdStandard], false);
            var mode = PresetValues.Where(p => p.Value == preset.CurrentValue).Select(p => (ModeConfigs?)p.Key).FirstOrDefault();
            return new ColorModeConfig
            {
                Mode = mode,
                CustomRgbValue = new CustomColorMode
                {
                    R = getCustomVCPCommands(HXArmada.VCP_RED_GAIN, 128),
                    G = getCustomVCPCommands(HXArmada.VCP_GREEN_GAIN, 128),
                    B = getCustomVCPCommands(HXArmada.VCP_BLUE_GAIN, 128)
                },
                SupportModes = PresetValues.Keys.ToList()
            };
        }
    }
}
