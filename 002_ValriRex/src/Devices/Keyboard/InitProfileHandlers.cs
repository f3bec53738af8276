/*
 * Declares five delegate types, each taking one keyboard model's profile class. A handler for one
 * model cannot be assigned to another model's delegate.
 */
namespace ValriRex.Devices.Keyboard
{
    public delegate void CMDKBAlloyEliteIIInitProfileHandler(ProfileAlloyEliteII profile);

    public delegate void CMDKBAlloyEliteInitProfileHandler(ProfileAlloyElite profile);

    public delegate void CMDKBAlloyOriginsCoreInitProfileHandler(ProfileAlloyOriginsCore profile);

    public delegate void CMDKBAlloyOriginsInitProfileHandler(ProfileAlloyOrigins profile);

    public delegate void HXAlloyFPSInitProfileHandler(HXAlloyFPSProfileInfo profile);
}
