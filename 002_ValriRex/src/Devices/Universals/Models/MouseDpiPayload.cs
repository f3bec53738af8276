/*
 * Data holders for mouse DPI settings: the profiles to apply, the polling rate, a list of
 * resolution and color pairs, and the index of the pair in use.
 */
using ValriRex.Common;
using ValriRex.Common.Universls;
using System.Collections.Generic;

namespace ValriRex.Devices.Universals.Models
{
    public class MouseDpiPayload
    {
        public IList<int> ApplyProfiles { get; set; }
        public PollingRates PollingRateConfig { get; set; }

        public List<DpiConfig> AllDpiConfigs { get; set; }
        /// <summary>
        /// 当前应用的key索引，预设值为1=1000 dpi，范围1-5
        /// </summary>
        public byte CurrentApplyIndex { get; set; }
    }
    public class DpiConfig
    {
        public int Resolution { get; set; }
        public Color Color { get; set; }
    }
}
