/*
 * Wraps a DTS APO request as a forced command. The constructor sets Force and stores the handler,
 * and Execute runs the base step and then passes Info to that handler.
 */
using ValriRex.Devices.Headset.DTS;

namespace ValriRex.Devices.Headset.Cloud3Wireless
{
    public class CMDHSCloud3WirelessDTSAPO : CMDHSCloud3WirelessBase
    {
        public CMDHSCloud3WirelessDTSAPO(HXCommandHandler handler)
        {
            Force = true;

            Handler = handler;
        }

        public DTSAPOCommand Action { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);
            Handler?.Invoke(this, Info);
        }

        public object Info { get; set; }
    }
}
