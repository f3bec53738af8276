/*
 * Reads the charger state with code 0x8A and maps reply byte 2 to a ChargingStatus kept in
 * ChargerState; Handler receives null.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessGetChargerState : CMDHSCloud2CoreWirelessBase
    {
        public ChargingStatus? ChargerState { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x8A;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData == null) return;

            // Only 1 means wire charging; 0, 2 or any other value becomes NoCharging.
            if (returnedData[2] == 1)
            {
                ChargerState = ChargingStatus.WireCharging;
            }
            else
            {
                ChargerState = ChargingStatus.NoCharging;
            }


            Handler?.Invoke(this, null);
        }
    }
}
