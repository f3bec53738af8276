/*
 * Runs the base step, sends bytes 33, 187, 7 and keeps reply byte 3 in Duration. Handler is not
 * called here.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessGetAutoShutdown : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 7;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            // A reply counts only if its byte 2 echoes the 7 sent. Otherwise Duration keeps its
            // earlier value, null on a new instance.
            if (returnedData != null && returnedData[2] == data[2])
            {
                this.Duration = returnedData[3];
            }
        }

        public byte? Duration { get; set; }
    }
}
