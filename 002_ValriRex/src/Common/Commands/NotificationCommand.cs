using Newtonsoft.Json;
using System;

namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Flags start at Default. Running this command sends no response, since RunAsync isn't
    /// overridden.
    /// </summary>
    public class NotificationCommand : Command
    {
        public NotificationCommandFlags Flags { get; set; } = NotificationCommandFlags.Default;
        public bool IsSilent { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Icon { get; set; }
        public string Tag { get; set; }
    }
}
