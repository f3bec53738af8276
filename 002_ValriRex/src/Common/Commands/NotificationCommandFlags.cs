using System;

namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Fields of a notification command
    /// </summary>
    [Flags]
    public enum NotificationCommandFlags
    {
        Title = 0x0001,
        Message = 0x0002,
        Icon = 0x0004,
        Tag = 0x0008,
        IsSilent = 0x0010,
        /// <summary>
        /// Default is 0x0003. Icon, Tag and IsSilent are never part of it and must be added
        /// explicitly.
        /// </summary>
        Default = Title | Message
    }

}
