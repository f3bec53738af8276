using ValriRex.Common;

namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    /// <summary>
    /// Runs the base step, sends a pairing request and, when the reply echoes the request code in
    /// byte 2, stores Utils.BytesToInt of the reply from offset 5 in PairID.
    /// </summary>
    public class CMDHSCloudAlphaWirelessGetPairingInfo : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 4;

            // Dongles use request code 13 instead of 4. The echo check compares with whichever
            // code was sent, so a dongle answering 4 is rejected.
            if (IsDongle(device))
            {
                data[2] = 13;
            }

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData[2] == data[2])
            {
                PairID = Utils.BytesToInt(returnedData, 5);
            }
        }

        /// <summary>
        /// PairID stays 0 when no matching reply arrives. Handler is not called.
        /// </summary>
        public int PairID { get; set; }
    }
}
