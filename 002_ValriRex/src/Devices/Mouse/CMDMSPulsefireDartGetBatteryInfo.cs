namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Reads the battery capacity (byte 5) and charging status (byte 6). A missing reply leaves
    /// every property unchanged and skips Handler.
    /// </summary>
    public class CMDMSPulsefireDartGetBatteryInfo : CMDMSPulsefireDartBase
    {
        public bool SafeMode { get; set; }

        public int Capacity { get; set; }

        public ChargingStatus ChargingStatus { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] request = new byte[65];
            request[0x01] = 0x51;

            byte[] resp = null;
            // SafeMode uses the retrying send; otherwise only one attempt is made.
            if (SafeMode)
            {
                resp = Execute(device, request, true);
            }
            else
            {
                device.SetOutputReport(request[0x01], request);
                resp = device.GetInputReport(request[0x01]);
            }

            if (resp == null)
            {
                return;
            }

            Capacity = resp[0x05];
            switch (resp[0x06])
            {
                case 0: ChargingStatus = ChargingStatus.NoCharging;
                    break;
                case 1: ChargingStatus = ChargingStatus.WireCharging;
                    break;
                case 2: ChargingStatus = ChargingStatus.FullCharged;
                    break;
            }

            if (Handler != null)
                Handler(this, Capacity);
        }
    }
}
