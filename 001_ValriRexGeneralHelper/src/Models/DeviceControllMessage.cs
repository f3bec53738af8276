/*
 * Pairs a control action with an untyped payload object; the constructor sets both.
 */
namespace ValriRexGeneralHelper.Models
{
    public enum DeviceControlAction
    {
        SetWifiChannel,
        GetWiFiChannels
    }
    public class DeviceControllMessage
    {
        public DeviceControllMessage(DeviceControlAction action, object data) {
            Action = action;
            Data = data;
        }

        public DeviceControlAction Action { get; set; }
        public object Data { get; set; }
    }
}
