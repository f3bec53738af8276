/*
 * Data holders for a macro setup: the profiles to apply and a switch-layer byte, plus groups that
 * tie a source trigger to a list of actions with a play action and repeat count. Each action names
 * a destination trigger, a delay in milliseconds and a press action.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Models
{
    class MacroPayload
    {
        public IList<int> ApplyProfiles { get; set; }

        public List<MacroGroup> AllMacroGroups { get; set; }
        public byte SwitchLayer { get; set; }
    }
    class MacroGroup
    {
        public List<MacroAction> AllMacroActions { get; set; }
        public byte GroupID { get; set; }
        public PhysicalTrigger SourceKeyCode { get; set; }
        public PlayActions PlayAction { get; set; }
        public byte RepeatTimes { get; set; }
    }
    class MacroAction
    {
        public PhysicalTrigger DestinationKeyCode { get; set; }
        /// <summary>
        /// 按键延迟时间ms
        /// </summary>
        public int DelayTime { get; set; }
        public PressActions PressAction { get; set; }
    }
}
