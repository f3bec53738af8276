/*
 * Runs the base step, sends bytes 33, 187, 11 and reads one input report. Battery takes reply byte
 * 3, so it ranges 0 to 255.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessGetBatteryInfo : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 11;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData[2] == data[2])
            {
                // Battery and the Handler call happen only when reply byte 2 echoes the 11 sent. A
                // missing or mismatched reply leaves Battery null and skips Handler.
                this.Battery = returnedData[3];

                Handler?.Invoke(this, Battery);
            }
        }

        public int? Battery
        {
            get;
            set;
        }
    }
}
