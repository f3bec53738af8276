/*
 * Delegate type whose only parameter is a ProfileAlloyOrigins60.
 */
namespace ValriRex.Devices.Keyboard.Origins60
{
    public delegate void CMDKBAlloyOrigins60InitProfileHandler(ProfileAlloyOrigins60 profile);
}
