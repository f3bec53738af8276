namespace ValriRex.Devices.Headset.CloudMIXBuds
{
    /// <summary>
    /// Reads the dongle's low-latency link to the buds; the buds count as connected while it is up.
    /// </summary>
    public class CMDHSCloudMIXBudsGetLowLatency : CMDHSCloudMIXBudsBase
    {
        public const byte Code = 0xF2;

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] returnedData = Request(device, Code);
            // Without an answer the buds count as not connected.
            Connected = returnedData != null && returnedData[3] == 0x01;

            Handler?.Invoke(this, Connected);
        }

        public bool Connected { get; private set; }
    }
}
