using ValriRex.Devices.Headset.DTS;

namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessDTSAPO : CMDHSCloud2CoreWirelessBase
    {
        public CMDHSCloud2CoreWirelessDTSAPO(HXCommandHandler handler)
        {
            Force = true;

            Handler = handler;
        }

        public DTSAPOCommand Action { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            // Runs the base, then passes Info to the handler; Info stays null unless a caller set
            // it.
            base.Execute(device);
            Handler?.Invoke(this, Info);
        }

        public object Info { get; set; }
    }
}
