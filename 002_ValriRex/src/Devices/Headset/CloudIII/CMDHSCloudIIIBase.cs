namespace ValriRex.Devices.Headset.CloudIII
{
    /// <summary>
    /// Commands of this model are feature reports 0x20 from the device's CreateBuffer: byte 1 is
    /// the code (0x8n writes setting n, 0x0n reads it back), byte 2 the value.
    /// </summary>
    public abstract class CMDHSCloudIIIBase : HXCommandBase
    {
        /// <summary>
        /// Reads setting code and returns the feature report that answers it.
        /// </summary>
        protected byte[] Read(SelviTecDevice device, byte code)
        {
            byte[] data = device.CreateBuffer();
            data[1] = code;

            device.RequestAck();
            device.SetFeatureReport(data);
            device.WaitAck();

            return device.GetFeatureReport(data[0]);
        }
    }
}
