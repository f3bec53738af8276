/*
 * Reads sidetone on or off with code 0x84; IsOn is true only when reply byte 2 equals 1, and
 * Handler is then called with null.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    /// <summary>
    /// A CMD_HS_CLOUD_2_CORE_W__GET_SIDETONE command.
    /// </summary>
    public class CMDHSCloud2CoreWirelessGetSidetone : CMDHSCloud2CoreWirelessBase
    {
        /// <summary>
        /// Isons.
        /// </summary>
        public bool? IsOn { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x84;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            // Without a reply the method returns before Handler, so IsOn keeps its earlier value,
            // which is null on a new instance.
            if (returnedData == null) return;

            IsOn = (returnedData[2] == 1);

            Handler?.Invoke(this, null);
        }
    }
}
