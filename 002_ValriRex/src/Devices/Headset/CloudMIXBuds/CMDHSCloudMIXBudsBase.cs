namespace ValriRex.Devices.Headset.CloudMIXBuds
{
    /// <summary>
    /// Requests go out as output report 0D 3E with the request code in byte 2, like the battery
    /// report the dongle sends (0D 3E F1 left right); the answer is the input report that echoes
    /// 0D 3E and the code, with its data from byte 3.
    /// </summary>
    public abstract class CMDHSCloudMIXBudsBase : HXCommandBase
    {
        public const byte ReportId = 0x0D;
        public const byte Group = 0x3E;

        /// <summary>
        /// Returns the answer to the request code, or null when none came.
        /// </summary>
        protected byte[] Request(SelviTecDevice device, byte code)
        {
            byte[] data = device.CreateBuffer();
            data[0] = ReportId;
            data[1] = Group;
            data[2] = code;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData.Length > 5 && returnedData[0] == ReportId && returnedData[1] == Group && returnedData[2] == code)
            {
                return returnedData;
            }
            return null;
        }
    }
}
