namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    /// <summary>
    /// The commands of this model have the same members as the Cloud Alpha Wireless family, over
    /// this model's frame: the device's CreateBuffer fills 06 FF BB, the command code goes to byte
    /// 3 and the value to byte 4, and a reply carries the same code in byte 3 and its value in
    /// byte 4 (the battery level in byte 7), as the device's own status reports do. Codes the
    /// device reports by itself (link 0x01, battery 0x02, charge 0x03, auto-off 0x07, mic mute
    /// 0x20, sidetone 0x21) are queried with those codes; the others use the Alpha family's codes.
    /// </summary>
    public abstract class CMDHSCloudIIWirelessDTSBase : HXCommandBase
    {
        /// <summary>
        /// These product IDs are the dongle; any other ID is the headset.
        /// </summary>
        public bool IsDongle(SelviTecDevice device)
        {
            return device.ProductID == 0x018B || device.ProductID == 0x0696;
        }

        /// <summary>
        /// Sends the code with its value and returns the reply that echoes the code, or null.
        /// </summary>
        protected byte[] Query(SelviTecDevice device, byte code, byte value = 0)
        {
            byte[] data = device.CreateBuffer();
            data[3] = code;
            data[4] = value;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData.Length > 4 && returnedData[3] == code)
            {
                return returnedData;
            }
            return null;
        }

        /// <summary>
        /// Sends the code with its value; no reply is read.
        /// </summary>
        protected void Send(SelviTecDevice device, byte code, byte value)
        {
            byte[] data = device.CreateBuffer();
            data[3] = code;
            data[4] = value;

            device.SetOutputReport(data);
        }
    }
}
