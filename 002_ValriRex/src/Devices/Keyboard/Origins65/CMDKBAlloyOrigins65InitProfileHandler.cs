/*
 * Delegate type whose only parameter is a ProfileAlloyOrigins65.
 */
namespace ValriRex.Devices.Keyboard.Origins65
{
    public delegate void CMDKBAlloyOrigins65InitProfileHandler(ProfileAlloyOrigins65 profile);
}
