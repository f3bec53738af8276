namespace ValriRex.Devices.Headset.Generic.Command
{
    /// <summary>
    /// Reads the headset battery: a 64-byte feature report 0xFF with code 0x02 in byte 1; the
    /// answer echoes the code, with the level (0..100) in byte 2 and the charge state in byte 3
    /// (0 not charging, 1 charging, 2 full). Available is false without such an answer.
    /// </summary>
    public class CMDHSCloudStingerCoreWirelessGetBattery : CMDHSCloudStingerCoreWirelessBase
    {
        private const byte Code = 0x02;

        public bool Available { get; private set; }

        public int Battery { get; private set; }

        public ChargingStatus ChargingStatus { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 0xFF;
            data[1] = Code;
            device.SetFeatureReport(data);

            byte[] returnedData = device.GetFeatureReport();
            Available = returnedData != null && returnedData.Length > 3 && returnedData[1] == Code && returnedData[2] <= 100;
            if (Available)
            {
                Battery = returnedData[2];
                switch (returnedData[3])
                {
                    case 1:
                        ChargingStatus = ChargingStatus.WireCharging;
                        break;
                    case 2:
                        ChargingStatus = ChargingStatus.FullCharged;
                        break;
                    default:
                        ChargingStatus = ChargingStatus.NoCharging;
                        break;
                }
            }

            Handler?.Invoke(this, Available);
        }
    }
}
