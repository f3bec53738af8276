using System;

namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Identifies a preset and game link pair; running it sends no response.
    /// </summary>
    public class GamelinkActivedCommand : Command
    {
        public Guid PresetID { get; set; }
        public Guid GamelinkID { get; set; }
    }
}
