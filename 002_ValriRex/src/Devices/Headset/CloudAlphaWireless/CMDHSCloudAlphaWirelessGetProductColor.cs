/*
 * Runs the base step, sends bytes 33, 187, 14 and, when the reply echoes 14 in byte 2, stores byte
 * 3 in Color.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessGetProductColor : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 14;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData[2] == data[2])
            {
                this.Color = returnedData[3];
            }
        }

        /// <summary>
        /// Color is a non-nullable byte, so it stays 0 without a matching reply. Handler is not
        /// called.
        /// </summary>
        public byte Color { get; set; }
    }
}
