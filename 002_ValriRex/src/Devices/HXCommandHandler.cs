/*
 * Callback type that receives an HXCommandBase and an untyped info object.
 */
using ValriRex.Common;
using ValriRex.Common.Commands;
using ValriRex.Common.Commands.Devices;

namespace ValriRex.Devices
{
    public delegate void HXCommandHandler(HXCommandBase cmd,object info);
}
