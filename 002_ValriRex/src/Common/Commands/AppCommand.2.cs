/*
 * Gives AppCommand a non-generic form whose Parameter is typed object, so callers need no type
 * argument.
 */
using System.Drawing.Imaging;
using static ValriRex.Common.Logger;
using ValriRex.Common.RPCFunctions;
using ValriRex.Devices;
using ValriRex.Model;
using Windows.Foundation.Collections;
using ValriRex.Analytics;
using ValriRex.Common.Communication;

namespace ValriRex.Common.Commands
{
    public class AppCommand : AppCommand<object>
    {

    }
}
