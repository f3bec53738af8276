// Stand-in for the Windows Runtime namespaces Windows.UI.Notifications (toasts) and
// Windows.Data.Xml.Dom (the toast's XML, kept in System.Xml). A toast is shown as one line on
// standard output: "Toast: <text>|<text>..." followed by its tag and group when set.
using global::System;
using global::System.Linq;
using Windows.Data.Xml.Dom;

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        IXmlNode AppendChild(IXmlNode newChild);
    }

    /// <summary>
    /// The System.Xml node behind an IXmlNode of this stand-in.
    /// </summary>
    internal interface INodeHolder
    {
        global::System.Xml.XmlNode Node { get; }
    }

    public sealed class XmlElement : IXmlNode, INodeHolder
    {
        private readonly global::System.Xml.XmlNode node;

        internal XmlElement(global::System.Xml.XmlNode node)
        {
            this.node = node;
        }

        global::System.Xml.XmlNode INodeHolder.Node => node;

        public string InnerText
        {
            get => node.InnerText;
            set => node.InnerText = value;
        }

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            node.AppendChild(((INodeHolder)newChild).Node);
            return newChild;
        }
    }

    public sealed class XmlText : IXmlNode, INodeHolder
    {
        private readonly global::System.Xml.XmlNode node;

        internal XmlText(global::System.Xml.XmlNode node)
        {
            this.node = node;
        }

        global::System.Xml.XmlNode INodeHolder.Node => node;

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            node.AppendChild(((INodeHolder)newChild).Node);
            return newChild;
        }
    }

    public sealed class XmlNodeList
    {
        private readonly global::System.Xml.XmlNodeList nodes;

        internal XmlNodeList(global::System.Xml.XmlNodeList nodes)
        {
            this.nodes = nodes;
        }

        /// <summary>
        /// Every node comes back as an XmlElement here, whatever its kind, while Windows gives text
        /// nodes as XmlText.
        /// </summary>
        public IXmlNode this[int index] => new XmlElement(nodes[index]);
    }

    public sealed class XmlDocument
    {
        internal readonly global::System.Xml.XmlDocument Document = new global::System.Xml.XmlDocument();

        public void LoadXml(string xml) => Document.LoadXml(xml);

        public IXmlNode SelectSingleNode(string xpath)
        {
            var node = Document.SelectSingleNode(xpath);
            return node == null ? null : new XmlElement(node);
        }

        public XmlElement CreateElement(string tagName) => new XmlElement(Document.CreateElement(tagName));

        public XmlText CreateTextNode(string data) => new XmlText(Document.CreateTextNode(data));

        public XmlNodeList GetElementsByTagName(string tagName) => new XmlNodeList(Document.GetElementsByTagName(tagName));
    }
}

namespace Windows.UI.Notifications
{
    public enum ToastTemplateType
    {
        ToastText02
    }

    public static class ToastNotificationManager
    {
        /// <summary>
        /// ToastText02: a title and a body text.
        /// </summary>
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var content = new XmlDocument();
            content.LoadXml($"<toast><visual><binding template='{type}'><text id='1'/><text id='2'/></binding></visual></toast>");
            return content;
        }

        public static ToastNotifier CreateToastNotifier() => new ToastNotifier();
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }

        public string Tag { get; set; }

        public string Group { get; set; }
    }

    public sealed class ToastNotifier
    {
        internal ToastNotifier()
        {
        }

        public void Show(ToastNotification notification)
        {
            var texts = notification.Content.Document.GetElementsByTagName("text").Cast<global::System.Xml.XmlNode>().Select(n => n.InnerText);
            var line = "Toast: " + string.Join("|", texts);
            if (notification.Tag != null || notification.Group != null)
                line += $" [tag {notification.Tag}, group {notification.Group}]";
            Console.WriteLine(line);
        }
    }
}
