/*
 * Sends the battery-level request (code 0x89), reads the answering input report and stores reply
 * byte 4 in Level; Handler gets null, so callers read Level.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    /// <summary>
    /// A CMD_HS_CLOUD_2_CORE_W__GET_BATTERY_LEVEL command.
    /// </summary>
    public class CMDHSCloud2CoreWirelessGetBatteryLevel : CMDHSCloud2CoreWirelessBase
    {
        /// <summary>
        /// Levels.
        /// </summary>
        public int? Level { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x89;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData == null) return;

            // When bytes 2 and 3 are both zero, Level stays null, yet Handler still runs; with no
            // reply at all, the method returns before Handler.
            if (returnedData[2] != 0 || returnedData[3] != 0)
            {
                Level = returnedData[4];
            }

            Handler?.Invoke(this, null);
        }
    }
}
