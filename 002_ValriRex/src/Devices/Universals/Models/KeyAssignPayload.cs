using ValriRex.Devices.Universals.Commoms;
using System.Collections.Generic;

namespace ValriRex.Devices.Universals.Models
{
    /// <summary>
    ///Key Assigns  Data Container
    /// </summary>
    class KeyAssignPayload
    {
        /// <summary>
        /// 将要应用的组列表
        /// </summary>
        public IList<int> ApplyProfiles { get; set; }
        /// <summary>
        /// 所有物理按键定义
        /// </summary>
        public List<KeyDefinitionBase> AllKeysDefinition { get; set; }
        /// <summary>
        /// 2.主层：1 ；2.层切换：11（切换到第一层则按住按键K12+K1，切换到第二层则按住K12+K2）
        /// </summary>
        public byte SwitchLayer { get; set; }
    }
}
