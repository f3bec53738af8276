/*
 * Reports whether the headset is connected. Non-dongle devices count as connected with no I/O,
 * while dongles are asked with bytes 33, 187, 3.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessGetWirelessState : CMDHSCloudAlphaWirelessBase
    {
        public bool Connected { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            // A non-dongle returns before the base step's effects are followed by any report, with
            // Connected set to true.
            if (IsDongle(device) == false)
            {
                Connected = true;
                return;
            }

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 3;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData[2] == data[2])
            {
                // Only state 2 means connected, so a reply byte 3 of 1 gives false. A missing or
                // mismatched reply leaves Connected false.
                Connected = (returnedData[3] == 2);
            }
        }
    }
}
