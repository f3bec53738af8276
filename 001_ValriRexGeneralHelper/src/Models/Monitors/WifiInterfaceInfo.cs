/*
 * Fields parsed from one interface block of netsh wlan output; Channel stays 0 when no channel
 * line was read.
 */
namespace ValriRexGeneralHelper.Models.Monitors
{
    public class WifiInterfaceInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string State { get; set; }
        public string Band { get; set; }
        public int Channel { get; set; }

    }
}
