using System.Drawing.Imaging;
using ValriRex.Common.Logger;
using ValriRex.Common.RPCFunctions;
using ValriRex.Devices;
using ValriRex.Model;
using NGenuity_CSharpDLL;
using Windows.Foundation.Collections;
using ValriRex.Analytics;
using ValriRex.Common.Communication;
using ValriRex.Service;
using SoftwareUpdateCenter;
using ValriRex.UI.Startup;
using ValriRex.Update;

namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Fixes T to object, so a parameter of any type is carried as object.
    /// </summary>
    public class AppCommand : AppCommand<object>
    {

    }
}
