namespace ValriRex.Devices.Headset.CloudMIXBuds
{
    /// <summary>
    /// Asks for the battery levels; the answer has the layout of the battery report (left in byte
    /// 3, right in byte 4) followed by the case level in byte 5.
    /// </summary>
    public class CMDHSCloudMIXBudsGetBatteryInfo : CMDHSCloudMIXBudsBase
    {
        public const byte Code = 0xF1;

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] returnedData = Request(device, Code);
            if (returnedData != null)
            {
                LeftBattery = returnedData[3];
                RightBattery = returnedData[4];
                CaseBattery = returnedData[5];

                Handler?.Invoke(this, null);
            }
        }

        public byte LeftBattery { get; private set; }
        public byte RightBattery { get; private set; }
        public byte CaseBattery { get; private set; }
    }
}
