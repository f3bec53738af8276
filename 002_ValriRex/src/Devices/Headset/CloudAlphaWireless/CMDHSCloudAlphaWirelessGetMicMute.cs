/*
 * Runs the base step, sends bytes 33, 187, 10 and reads the reply. When byte 2 echoes 10, Muted
 * becomes true only for byte 3 equal to 1.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessGetMicMute : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 10;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData[2] == data[2])
            {
                // Handler receives the new Muted value. A missing or mismatched reply skips it and
                // leaves Muted null on a new instance.
                Muted = (returnedData[3] == 1) ? true : false;

                Handler?.Invoke(this, Muted);
            }
        }

        public bool? Muted
        {
            get;
            set;
        }
    }
}
