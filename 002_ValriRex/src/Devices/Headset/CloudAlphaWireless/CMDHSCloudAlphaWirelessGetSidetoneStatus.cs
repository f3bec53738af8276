/*
 * Runs the base step, sends bytes 33, 187, 5 and reads the reply. When byte 2 echoes 5, On is true
 * only for byte 3 equal to 1.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessGetSidetoneStatus : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 5;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData[2] == data[2])
            {
                // Handler receives On. A missing or mismatched reply skips Handler and leaves On
                // null on a new instance.
                On = (returnedData[3] == 1) ? true : false;

                Handler?.Invoke(this, On);
            }
        }

        public bool? On
        {
            get;
            set;
        }
    }
}
