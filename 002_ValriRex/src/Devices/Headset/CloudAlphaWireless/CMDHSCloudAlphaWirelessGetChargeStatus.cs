/*
 * Runs the base step, sends bytes 33, 187, 12 and maps reply byte 3 to a ChargingStatus, which is
 * also passed to Handler.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessGetChargeStatus : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 12;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData != null && returnedData[2] == data[2])
            {
                // Only 0 and 1 are mapped. Any other byte leaves Status as it was, null on a new
                // instance, so Handler can receive null.
                switch(returnedData[3])
                {
                    case 0:
                        Status = ChargingStatus.NoCharging;
                        break;
                    case 1:
                        Status = ChargingStatus.WireCharging;
                        break;
                }

                // Handler fires for every reply whose byte 2 echoes 12, whether or not Status
                // changed.
                Handler?.Invoke(this, Status);
            }
        }

        public ChargingStatus? Status
        {
            get;
            set;
        }
    }
}
