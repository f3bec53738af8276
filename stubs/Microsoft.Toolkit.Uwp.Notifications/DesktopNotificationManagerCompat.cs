// Stand-in for Microsoft.Toolkit.Uwp.Notifications (DesktopNotificationManagerCompat and
// NotificationActivator): toasts go to the Windows.UI.Notifications stand-in, which prints them;
// no toast can be clicked, so no activator is ever called.
using Windows.UI.Notifications;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public static class DesktopNotificationManagerCompat
    {
        /// <summary>
        /// Windows registers the activator's COM class here; with nothing to click there is
        /// nothing to register.
        /// </summary>
        public static void RegisterActivator<T>() where T : NotificationActivator
        {
        }

        public static ToastNotifier CreateToastNotifier() => ToastNotificationManager.CreateToastNotifier();
    }

    public abstract class NotificationActivator
    {
        public abstract void OnActivated(string arguments, NotificationUserInput userInput, string appUserModelId);

        /// <summary>
        /// The COM callback a clicked toast calls on Windows.
        /// </summary>
        public interface INotificationActivationCallback
        {
        }
    }

    /// <summary>
    /// The text and choices a user entered on a clicked toast.
    /// </summary>
    public sealed class NotificationUserInput
    {
        private NotificationUserInput()
        {
        }
    }
}
