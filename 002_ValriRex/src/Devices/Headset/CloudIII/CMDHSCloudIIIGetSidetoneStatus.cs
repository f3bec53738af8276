namespace ValriRex.Devices.Headset.CloudIII
{
    /// <summary>
    /// Reads the setting that CMDHSCloudIIISetSidetoneStatus writes with 0x86; 0x01 is on.
    /// </summary>
    public class CMDHSCloudIIIGetSidetoneStatus : CMDHSCloudIIIBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte[] data = Read(device, 0x06);
            if (data != null)
            {
                Handler?.Invoke(this, data[2] == 0x01);
            }
        }
    }
}
