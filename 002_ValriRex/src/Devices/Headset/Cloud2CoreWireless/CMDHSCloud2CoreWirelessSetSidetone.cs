/*
 * Switches sidetone with code 0x01, where byte 2 is 1 for on and 0 for off, and reads one input
 * report after the write.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    /// <summary>
    /// A CMD_HS_CLOUD_2_CORE_W__SET_SIDETONE command.
    /// </summary>
    public class  CMDHSCloud2CoreWirelessSetSidetone : CMDHSCloud2CoreWirelessBase
    {
        /// <summary>
        /// Isons.
        /// </summary>
        public bool? IsOn { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            if (IsOn != null)
            {
                byte[] data = device.CreateBuffer();
                data[1] = 0x01;
                data[2] = (IsOn != null && IsOn.Value) ? (byte)1 : (byte)0;

                device.SetOutputReport(data);
                device.GetInputReport();
            }
            // Handler is called even when IsOn is null and no report was sent, unlike the mute
            // setters.
            Handler?.Invoke(this, null);
        }
    }
}
