/*
 * Settings for mirroring a screen onto a lighting matrix. They hold every known monitor, the one
 * being mirrored, and a VividRate value, and they are stored as DataContractSerializer bytes.
 */
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common.Monitors.Models;
using ValriRex.Effects;

namespace ValriRex.Common.Effects.MatrixConfigs.Effects
{
    public class ScreenMirrorConfigs : MatrixConfigsBase
    {
        /// <summary>
        /// Without an explicit choice, the first primary monitor is used, or null if none is
        /// primary. The list is copied, so later changes to allMonitors do not reach AllMirrors.
        /// </summary>
        public ScreenMirrorConfigs(IReadOnlyList<ScreenMirrorInfo> allMonitors, ScreenMirrorInfo currentMirror = null)
        {
            CurrentMirror = currentMirror == null
                ? allMonitors.FirstOrDefault(x => x.IsPrimary)
                : currentMirror;
            AllMirrors = new List<ScreenMirrorInfo>();

            foreach (var monitor in allMonitors)
            {
                AllMirrors.Add(monitor);
            }
        }

        public ScreenMirrorConfigs()
        {
        }

        public ScreenMirrorInfo CurrentMirror { get; set; }

        public List<ScreenMirrorInfo> AllMirrors { get; set; }

        /// <summary>
        /// Not set by either constructor, so it starts at 0.
        /// </summary>
        public int VividRate { get; set; }

        /// <summary>
        /// Sets speed 20 with an interval range of 20 to 200 and a default of 20 on the owning
        /// effect.
        /// </summary>
        public override void Init(EffectItemBase config)
        {
            config.Speed = 20;
            config.DefaultInterval = 20;
            config.MaxInterval = 200;
            config.MinInterval = 20;
        }

        public override MatrixConfigsBase Deserialize(byte[] buffers)
        {
            return buffers.Buffer2Object<ScreenMirrorConfigs>();
        }

        public override byte[] Serialize(MatrixConfigsBase config)
        {
            // The cast fixes the serializer's type to ScreenMirrorConfigs; any other config type
            // throws here.
            return ((ScreenMirrorConfigs)config).Object2Buffer();
        }
    }
}
