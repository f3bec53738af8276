namespace ValriRex.Devices.Microphone.SoloCast
{
    public class CMDMICSoloCastSetMuteStatus : CMDMICSoloCastBase
    {
        public bool Muted { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            // The same 0x01 and 0x00 values the device reports its mute state with.
            Send(device, SetMuteCode, Muted ? (byte)0x01 : (byte)0x00);
        }
    }
}
