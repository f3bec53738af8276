/*
 * Data holders for a two-layer preset lighting setup plus the profiles to apply. Layer 1 holds a
 * running mode and layer 2 a trigger effect; each carries speed, direction, a color level type and
 * a list of colors.
 */
using System.Collections.Generic;
using ValriRex.Common;

namespace ValriRex.Devices.Universals.Models
{
    public class PresetLightPayload
    {
        public IList<int> ApplyProfiles { get; set; }
        public Layer1Effect Layer1 { get; set; }
        public Layer2Effect Layer2 { get; set; }
    }
    public class Layer1Effect
    {
        public PresetLightModes Mode { get; set; }
        /// <summary>
        /// 预设灯效动作更新的速度值，预设范围0~16，为总更新次数
        /// </summary>
        public int FrameInertvalSpeed { get; set; }
        public PresetLightDirections Direction { get; set; }
        public PresetLightLevelColorTypes LevelColorType { get; set; }
        public List<Color> LevelColors { get; set; }
    }

    public class Layer2Effect
    {
        public PresetLightTriggerEffects Mode { get; set; }
        /// <summary>
        /// 触发动作灯效更新速度，预设范围0~16
        /// </summary>
        public int FrameInterval { get; set; }
        public PresetLightDirections Direction { get; set; }
        public PresetLightLevelColorTypes ColorLevelType { get; set; }
        /// <summary>
        /// Matches Layer1Effect in shape but with different names, so code reading both maps
        /// FrameInertvalSpeed to FrameInterval and LevelColors to ColorLevels.
        /// </summary>
        public List<Color> ColorLevels { get; set; }
    }
}
