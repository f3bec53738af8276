/*
 * Writes a sidetone level with code 0x05 after clamping Volume to -5..5. The clamp also rewrites
 * the Volume property, so 9 becomes 5.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    /// <summary>
    /// A CMD_HS_CLOUD_2_CORE_W__SET_SIDETONE_VOLUME command.
    /// </summary>
    public class  CMDHSCloud2CoreWirelessSetSidetoneVolume : CMDHSCloud2CoreWirelessBase
    {
        /// <summary>
        /// Volumes.
        /// </summary>
        public int? Volume { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            if (Volume != null)
            {
                if (Volume.Value > 5) Volume = 5;
                if (Volume.Value < -5) Volume = -5;

                byte[] data = device.CreateBuffer();
                data[1] = 0x05;
                // The byte cast keeps the low 8 bits, so -5 goes out as 0xFB, which
                // GetSidetoneVolume decodes back to -5. Handler runs even when Volume is null.
                data[2] = (byte)Volume.Value;

                device.SetOutputReport(data);
                device.GetInputReport();
            }
            Handler?.Invoke(this, null);
        }
    }
}
