namespace ValriRex.Devices.Microphone.SoloCast
{
    /// <summary>
    /// Output report 0x66 with the code in byte 1 and the value in byte 2, as the DuoCast audio
    /// interface takes it: 0x06 sets the mute, 0x86 asks for it. The answer, like a press of the
    /// mute button, arrives as input report 66 06/86 value.
    /// </summary>
    public abstract class CMDMICSoloCastBase : HXCommandBase
    {
        public const byte ReportId = 0x66;
        public const byte SetMuteCode = 0x06;
        public const byte GetMuteCode = 0x86;

        protected void Send(SelviTecDevice device, byte code, byte value = 0)
        {
            byte[] data = device.CreateBuffer();
            data[0] = ReportId;
            data[1] = code;
            data[2] = value;

            device.SetOutputReport(data);
        }
    }
}
