using ValriRex.Common;

namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSGetPairingInfo : CMDHSCloudIIWirelessDTSBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            // The dongle is queried with code 13 instead of 4.
            byte[] returnedData = Query(device, IsDongle(device) ? (byte)13 : (byte)4);
            if (returnedData != null && returnedData.Length >= 10)
            {
                // PairID follows the value byte; it stays 0 when the reply does not match.
                PairID = Utils.BytesToInt(returnedData, 6);
            }
        }

        public int PairID { get; set; }
    }
}
