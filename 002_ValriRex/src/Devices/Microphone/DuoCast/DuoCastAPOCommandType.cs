/*
 * Four commands numbered by position, from Initialize 0 to SetAINR 3.
 */
namespace ValriRex.Devices.Microphone.DuoCast
{
    public enum DuoCastAPOCommandType
    {
        Initialize,
        SetNoiseGate,
        SetLimiter,
        SetAINR,
    }
}
