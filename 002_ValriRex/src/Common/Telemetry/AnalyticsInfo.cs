using System;
using System.IO;
using Newtonsoft.Json;
using ValriRex.Analytics;

namespace ValriRex.Common.Telemetry
{
    /// <summary>
    /// The UI and preset counters of the current app lifecycle. Save stamps the stop time and
    /// writes them to Settings/analytics.json under the app's local folder.
    /// </summary>
    public class AnalyticsInfo
    {
        private static AnalyticsInfo _info;

        public static AnalyticsInfo Info => _info ?? (_info = new AnalyticsInfo());

        public AnalyticsUIInfo UI { get; } = new AnalyticsUIInfo();

        public AnalyticsPresetUIInfo Preset { get; } = new AnalyticsPresetUIInfo();

        public void Save()
        {
            lock (this)
            {
                UI.AppStoppedTime = DateTime.Now;
                string dataFolder = Path.Combine(Utils.LocalFolder, "Settings");
                Directory.CreateDirectory(dataFolder);
                File.WriteAllText(Path.Combine(dataFolder, "analytics.json"), JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }
    }
}
