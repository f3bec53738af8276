namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// The Dart's onboard profile has the same layout as the Pulsefire Haste Wireless one.
    /// </summary>
    public class ProfilePulsefireDart : ProfilePulsefireHasteWireless
    {
    }
}
