using System;
using System.Runtime.InteropServices;
using Microsoft.Toolkit.Uwp.Notifications; // Notifications library

namespace ValriRex.Common
{
    // The GUID CLSID must be unique to your app. Create a new GUID if copying this code.
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(NotificationActivator.INotificationActivationCallback))]
    [Guid("31E7C40F-5171-4548-A221-5B44B699EA49"), ComVisible(true)]
    public class HXNotificationActivator : NotificationActivator
    {
        /// <summary>
        /// Toast activations reach this COM-registered class, but the handler is empty, so clicking
        /// a notification triggers no action here.
        /// </summary>
        public override void OnActivated(string arguments, NotificationUserInput userInput, string appUserModelId)
        {
        }
    }
}
