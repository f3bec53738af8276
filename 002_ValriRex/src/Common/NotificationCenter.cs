/*
 * Shows Windows toast notifications from the desktop app through the Notifications compat library.
 * The static constructor registers the COM activator, so the activator is in place before the
 * first toast is shown. Each PopMessage overload builds toast XML holding a title text and a
 * message text, wraps it in a ToastNotification and shows it. All errors are swallowed, so a toast
 * that fails to build or show is simply not displayed.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Windows.Forms;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace ValriRex.Common
{
    public class NotificationCenter
    {
        static NotificationCenter()
        {
            DesktopNotificationManagerCompat.RegisterActivator<HXNotificationActivator>();
        }

        public static void PopMessage(string title, string message)
        {
            try
            {
                // ToastText02 has two text elements, so index 0 receives the title and index 1 the
                // message.
                var toastTemplate = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText02);
                var textNodes = toastTemplate.GetElementsByTagName("text");
                textNodes[0].AppendChild(toastTemplate.CreateTextNode(title));
                textNodes[1].AppendChild(toastTemplate.CreateTextNode(message));

                ToastNotification toast = new ToastNotification(toastTemplate);

                DesktopNotificationManagerCompat.CreateToastNotifier().Show(toast);
            }
            catch (Exception) { }
        }

        public static void PopMessage(string icon, string title, string message)
        {
            try
            {

                // A ToastGeneric binding with no children; the two text elements are appended
                // below, and the first text of a generic toast is shown as its title.
                string toastXmlString = @"<toast activationType='foreground'>
                                            <visual>
                                                <binding template='ToastGeneric'>
                                                </binding>
                                            </visual>
                                        </toast>";

                XmlDocument toastXml = new XmlDocument();
                toastXml.LoadXml(toastXmlString);

                IXmlNode bindingNode = toastXml.SelectSingleNode("//binding");

                // Title
                XmlElement titleNode = toastXml.CreateElement("text");
                titleNode.InnerText = title;
                bindingNode.AppendChild(titleNode);

                // Content
                XmlElement messageNode = toastXml.CreateElement("text");
                messageNode.InnerText = message;
                bindingNode.AppendChild(messageNode);

                ToastNotification toast = new ToastNotification(toastXml);

                DesktopNotificationManagerCompat.CreateToastNotifier().Show(toast);
            }
            catch (Exception) { }
        }

        public static void PopMessage(string tag, string title, string message, bool isSilent)
        {
            try
            {

                // bool.ToString gives True or False; lowercasing yields the true or false form
                // that the silent attribute of the audio element takes.
                string toastXmlString = @"<toast activationType='foreground'>
                                            <visual>
                                                <binding template='ToastGeneric'>
                                                </binding>
                                            </visual>
                                            <audio silent='" + isSilent.ToString().ToLowerInvariant() + @"' />
                                        </toast>";

                XmlDocument toastXml = new XmlDocument();
                toastXml.LoadXml(toastXmlString);

                IXmlNode bindingNode = toastXml.SelectSingleNode("//binding");

                // Title
                XmlElement titleNode = toastXml.CreateElement("text");
                titleNode.InnerText = title;
                bindingNode.AppendChild(titleNode);

                // Content
                XmlElement messageNode = toastXml.CreateElement("text");
                messageNode.InnerText = message;
                bindingNode.AppendChild(messageNode);

                ToastNotification toast = new ToastNotification(toastXml);

                // Tag and Group identify the toast, so a later toast with the same tag and title
                // replaces this one instead of adding another entry.
                toast.Tag = tag;
                toast.Group = title;

                DesktopNotificationManagerCompat.CreateToastNotifier().Show(toast);
            }
            catch (Exception) { }
        }
    }
}
