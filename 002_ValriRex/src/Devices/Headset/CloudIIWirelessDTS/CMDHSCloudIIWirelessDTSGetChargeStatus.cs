namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    public class CMDHSCloudIIWirelessDTSGetChargeStatus : CMDHSCloudIIWirelessDTSBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] returnedData = Query(device, 0x03);
            if (returnedData != null)
            {
                // Values outside 0..3 leave Status unchanged, as in the charge report.
                switch (returnedData[4])
                {
                    case 0:
                        Status = ChargingStatus.NoCharging;
                        break;
                    case 1:
                        Status = ChargingStatus.WireCharging;
                        break;
                    case 2:
                        Status = ChargingStatus.FullCharged;
                        break;
                    case 3:
                        Status = ChargingStatus.ChargeError;
                        break;
                }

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
