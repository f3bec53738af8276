namespace ValriRex.Devices.Headset.CloudIII
{
    /// <summary>
    /// Reads the product colour code (setting 0x0A), handed on as a byte.
    /// </summary>
    public class CMDHSCloudIIIGetColorCode : CMDHSCloudIIIBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte[] data = Read(device, 0x0A);
            if (data != null)
            {
                Handler?.Invoke(this, data[2]);
            }
        }
    }
}
