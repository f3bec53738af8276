using System;
using ValriRex.Common.Telemetry;

namespace ValriRex.Analytics
{
    /// <summary>
    /// Navigation counters of the current app lifecycle, kept in AnalyticsInfo.Info.
    /// </summary>
    public class AnalyticsUIInfo
    {
        private DateTime? _appStoppedTime;

        public static AnalyticsUIInfo Instance => AnalyticsInfo.Info.UI;

        public DateTime AppStartTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Now while the app runs; set when the lifecycle is saved.
        /// </summary>
        public DateTime AppStoppedTime
        {
            get => _appStoppedTime ?? DateTime.Now;
            set => _appStoppedTime = value;
        }

        public bool AutoStarted { get; set; }
        public int HeadsetAudio { get; set; }
        public int HeadsetButtons { get; set; }
        public int Home { get; set; }
        public int Settings { get; set; }
        public int KeyboardKeys { get; set; }
        public int KeyboardLights { get; set; }
        public int MemoryLights { get; set; }
        public int MicrophoneLights { get; set; }
        public int MicrophoneAudio { get; set; }
        public int MouseKeys { get; set; }
        public int MouseLights { get; set; }
        public int MouseSensor { get; set; }
        public int MousepadLights { get; set; }
    }

    /// <summary>
    /// Preset action counters of the current app lifecycle, kept in AnalyticsInfo.Info.
    /// </summary>
    public class AnalyticsPresetUIInfo
    {
        public static AnalyticsPresetUIInfo Instance => AnalyticsInfo.Info.Preset;

        public int ChangeIcon { get; set; }
        public int AddPreset { get; set; }
        public int DeletePreset { get; set; }
        public int DuplicatePreset { get; set; }
        public int ExportPreset { get; set; }
        public int ImportPreset { get; set; }
    }
}
