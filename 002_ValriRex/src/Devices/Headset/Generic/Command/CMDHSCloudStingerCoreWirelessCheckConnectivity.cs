namespace ValriRex.Devices.Headset.Generic.Command
{
    /// <summary>
    /// Asks the dongle whether the headset is linked: a 64-byte feature report 0xFF with code 0x01
    /// in byte 1; the answer (feature report 0xFF) echoes the code and holds 1 in byte 2 while
    /// linked. A headset without a dongle is always linked.
    /// </summary>
    public class CMDHSCloudStingerCoreWirelessCheckConnectivity : CMDHSCloudStingerCoreWirelessBase
    {
        private const byte Code = 0x01;

        public bool Connected { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            if (!IsDongle(device))
            {
                Connected = true;
            }
            else
            {
                byte[] data = device.CreateBuffer();
                data[0] = 0xFF;
                data[1] = Code;
                device.SetFeatureReport(data);

                byte[] returnedData = device.GetFeatureReport();
                Connected = returnedData != null && returnedData.Length > 2 && returnedData[1] == Code && returnedData[2] == 0x01;
            }

            Handler?.Invoke(this, Connected);
        }
    }
}
