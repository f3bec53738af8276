using Windows.Foundation;

namespace ValriRex.Devices
{
    /// <summary>
    /// PairingState can be read and set. PairingStateReport passes the device as sender together
    /// with the reported state.
    /// </summary>
    public interface IPairing
    {
        PairingStates PairingState { get; set; }

        void Pairing();

        event TypedEventHandler<SelviTecDevice, PairingStates> PairingStateReport;
    }

    /// <summary>
    /// Paring with SelviTec Ngenuity for power signal wake up.
    /// </summary>
    public enum PairingStates
    {
        /// <summary>
        /// Call pairing function
        /// </summary>
        Start,

        /// <summary>
        ///  Pairing is doing...
        /// </summary>
        Processing,

        /// <summary>
        /// Pairing Result: Success!
        /// </summary>
        Success,

        /// <summary>
        /// Pairing Result: Fail
        /// </summary>
        Fail,
    }
}
