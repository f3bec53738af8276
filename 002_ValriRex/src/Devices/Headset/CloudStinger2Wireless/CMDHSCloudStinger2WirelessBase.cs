namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    /// <summary>
    /// Every command is one output report 06 FF BB with the command code in byte 3 and its value
    /// in byte 4. Queries read nothing back: the headset answers with a status report of the same
    /// code (01 link, 02 battery, 03 charge, 06 sidetone, 07 auto-off), which the device handles as
    /// it arrives. Set codes follow the Cloud II Wireless DTS family.
    /// </summary>
    public abstract class CMDHSCloudStinger2WirelessBase : HXCommandBase
    {
        protected void Send(SelviTecDevice device, byte code, byte value = 0)
        {
            byte[] data = device.CreateBuffer();
            data[0] = 0x06;
            data[1] = 0xFF;
            data[2] = 0xBB;
            data[3] = code;
            data[4] = value;

            device.SetOutputReport(data);
        }
    }
}
