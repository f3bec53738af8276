/*
 * Runs the base step, sends bytes 33, 187, 8 and, for a reply echoing 8 in byte 2, sets Plugged
 * from byte 3. Handler is not called.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessGetMicBoomStatus : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 8;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData[2] == data[2])
            {
                // Plugged is a plain bool. A missing or mismatched reply leaves it false on a new
                // instance, which cannot be told apart from unplugged.
                this.Plugged = (returnedData[3] == 1) ? true : false;
            }
        }

        public bool Plugged
        {
            get;
            set;
        }
    }
}
