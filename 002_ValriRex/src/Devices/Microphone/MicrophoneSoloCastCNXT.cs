namespace ValriRex.Devices.Microphone
{
    /// <summary>
    /// The SoloCast edition with the Conexant codec: its HID interface is the second collection,
    /// with the same reports, so it adds nothing to MicrophoneSoloCast.
    /// </summary>
    public class MicrophoneSoloCastCNXT : MicrophoneSoloCast
    {
    }
}
