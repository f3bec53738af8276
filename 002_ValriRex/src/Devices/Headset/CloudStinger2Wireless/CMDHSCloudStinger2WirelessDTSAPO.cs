using ValriRex.Devices.Headset.DTS;

namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    public class CMDHSCloudStinger2WirelessDTSAPO : CMDHSCloudStinger2WirelessBase
    {
        public CMDHSCloudStinger2WirelessDTSAPO(HXCommandHandler handler)
        {
            Force = true;

            Handler = handler;
        }

        public DTSAPOCommand Action { get; set; }

        /// <summary>
        /// After the base runs, the handler receives Info, which is null unless a caller set it.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Handler?.Invoke(this, Info);
        }

        public object Info { get; set; }
    }
}
