/*
 * Holds a monitor's on-screen display settings, where a null member means the value was not given.
 * The Builder fills a config with fluent setters; the overloads taking a callback invoke it
 * immediately and store its result. Builder.Update merges a partial config into an existing one
 * field by field and skips every null part of the update. For each part the update carries, the
 * matching part of the current config must be non-null, because nested values are written into it.
 */
using System;

namespace ValriRex.Common.Monitors.Models
{
    public class OsdConfig
    {
        public OsdValue Brightness { get; set; } = null;

        public OsdValue Contrast { get; set; } = null;

        public OsdValue ResponseTime { get; set; } = null;

        /// <summary>
        /// Three states: on, off, or null for not given.
        /// </summary>
        public bool? AMDFreeSyncPremium { get; set; } = null;

        /// <summary>
        /// Has no initializer but still starts as null, like the other members.
        /// </summary>
        public ColorModeConfig ColorModeInfo { get; set; }

        public FpsConfig FPS { get; set; } = null;

        public CrosshairConfig Crosshair { get; set; } = null;

        /// <summary>
        /// Build returns the same instance every time without copying, so setters called after
        /// Build still change the built config.
        /// </summary>
        public class Builder
        {
            private readonly OsdConfig config = new OsdConfig();

            public OsdConfig Build()
            {
                return config;
            }

            public Builder SetBrightness(OsdValue brightness)
            {
                config.Brightness = brightness;
                return this;
            }

            public Builder SetContrast(OsdValue contrast)
            {
                config.Contrast = contrast;
                return this;
            }

            public Builder SetResponseTime(OsdValue responseTime)
            {
                config.ResponseTime = responseTime;
                return this;
            }

            /// <summary>
            /// The callback runs once, right away; an exception from it leaves this setter.
            /// </summary>
            public Builder SetResponseTime(Func<OsdValue> callback)
            {
                config.ResponseTime = callback.Invoke();
                return this;
            }

            public Builder SetAMDFreeSync(bool? isAMDFreeSync)
            {
                config.AMDFreeSyncPremium = isAMDFreeSync;
                return this;
            }


            public Builder SetAMDFreeSync(Func<bool?> callback)
            {
                config.AMDFreeSyncPremium = callback.Invoke();
                return this;
            }

            public Builder SetColorModeInfo(ColorModeConfig colorMode)
            {
                config.ColorModeInfo = colorMode;
                return this;
            }

            public Builder SetColorModeInfo(Func<ColorModeConfig> callback)
            {
                config.ColorModeInfo = callback.Invoke();
                return this;
            }

            public Builder SetFpsData(FpsConfig fps)
            {
                config.FPS = fps;
                return this;
            }

            public Builder SetFpsData(Func<FpsConfig> callback)
            {
                config.FPS = callback.Invoke();
                return this;
            }

            public Builder SetCrosshairData(CrosshairConfig crosshair)
            {
                config.Crosshair = crosshair;
                return this;
            }

            public Builder SetCrosshairData(Func<CrosshairConfig> callback)
            {
                config.Crosshair = callback.Invoke();
                return this;
            }

            /// <summary>
            /// Works only on its two arguments, not on the builder's own config. A null update does
            /// nothing.
            /// </summary>
            public void Update(OsdConfig current, OsdConfig update)
            {
                if (update == null) return;
                
                if (update.Brightness != null)
                    current.Brightness.CurrentValue = update.Brightness.CurrentValue;

                if (update.Contrast != null)
                    current.Contrast.CurrentValue = update.Contrast.CurrentValue;

                if (update.ResponseTime != null)
                    current.ResponseTime.CurrentValue = update.ResponseTime.CurrentValue;

                // Copied only when the update gives true or false.
                if (update.AMDFreeSyncPremium != null)
                    current.AMDFreeSyncPremium = update.AMDFreeSyncPremium;

                if (update.ColorModeInfo != null)
                {
                    if (update.ColorModeInfo.Mode != null)
                        current.ColorModeInfo.Mode = update.ColorModeInfo.Mode;
                }

                // Each color channel is copied only when it is non-null, so an update with just R
                // keeps the current G and B.
                if (update.ColorModeInfo != null && update.ColorModeInfo.CustomRgbValue != null)
                {
                    var r = update.ColorModeInfo.CustomRgbValue.R;
                    var g = update.ColorModeInfo.CustomRgbValue.G;
                    var b = update.ColorModeInfo.CustomRgbValue.B;
                    if (r != null)
                        current.ColorModeInfo.CustomRgbValue.R = update.ColorModeInfo.CustomRgbValue.R;
                    if (g != null)
                        current.ColorModeInfo.CustomRgbValue.G = update.ColorModeInfo.CustomRgbValue.G;
                    if (b != null)
                        current.ColorModeInfo.CustomRgbValue.B = update.ColorModeInfo.CustomRgbValue.B;
                }

                if (update.FPS != null)
                {
                    if (update.FPS.IsEnable != null)
                        current.FPS.IsEnable = update.FPS.IsEnable;

                    if (update.FPS.Color != null)
                        current.FPS.Color = update.FPS.Color;

                    if (update.FPS.Locations != null)
                        current.FPS.Locations = update.FPS.Locations;
                }
                if (update.Crosshair != null)
                {
                    if (update.Crosshair.IsEnable != null)
                        current.Crosshair.IsEnable = update.Crosshair.IsEnable;

                    // The list is taken only when its length matches the current one; for example,
                    // 2 entries against a current 3 are ignored. Current Configures must be
                    // non-null for the count check.
                    if (update.Crosshair.Configures != null
                        && update.Crosshair.Configures.Count == current.Crosshair.Configures.Count)
                    {
                        current.Crosshair.Configures = update.Crosshair.Configures;
                    }

                    if (update.Crosshair.Color != null)
                        current.Crosshair.Color = update.Crosshair.Color;

                    if (update.Crosshair.XAxis != null)
                        current.Crosshair.XAxis = update.Crosshair.XAxis;

                    if (update.Crosshair.YAxis != null)
                        current.Crosshair.YAxis = update.Crosshair.YAxis;
                }
            }
        }
    }

    /// <summary>
    /// Flags that default to false, one each for a full factory reset, the FPS overlay and the
    /// crosshair.
    /// </summary>
    public class OsdReset
    {
        public bool Factory { get; set; } = false;

        public bool FPS { get; set; } = false;

        public bool Crosshair { get; set; } = false;
    }
}
