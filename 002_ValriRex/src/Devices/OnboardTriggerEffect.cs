/*
 * Onboard trigger effects with explicit codes 0x00 to 0x03, where None is 0.
 */
namespace ValriRex.Devices
{
    public enum OnboardTriggerEffect
    {
        None = 0x00,
        Fade = 0x01,
        Explosion = 0x02,
        SelviTecFlame = 0x03,

    }
}
