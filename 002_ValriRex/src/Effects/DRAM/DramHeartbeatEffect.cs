/*
 * Describes the DRAM heartbeat effect, which adds an integer Delay to the shared DRAM settings.
 * Speed defaults to 300 and Delay to 1000. Delay is written as a 4-byte int after the base fields
 * and read back at the same place. It is also appended to Description and copied by Clone.
 */
using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    public class DramHeartbeatEffect : DramEffect
    {
        /// <summary>
        /// An int, serialized in 4 bytes.
        /// </summary>
        public int Delay { get; set; }
        public DramHeartbeatEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = DramEffectType.LoopedHeartbeat;
            this.Speed = 300;
            this.Delay = 1000;
        }

        public DramHeartbeatEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = DramEffectType.LoopedHeartbeat;
            this.Speed = 300;
            this.Delay = 1000;
            // Called last, so values from the stream override the defaults above.
            this.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Must stay after base.Serialize and match the ReadInt32 in Deserialize. Otherwise
            // every later field in the stream would be read from the wrong offset.
            writer.Write(Delay);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            Delay = reader.ReadInt32();
        }

        public override string Description
        {
            get
            {
                return $"{base.Description} Delay: {Delay}";
            }
        }

        public override EffectItemBase Clone()
        {
            // Type and the defaults come from the constructor; Delay and the other settings are
            // copied, and both lighting lists are cloned item by item.
            DramHeartbeatEffect neffect = new DramHeartbeatEffect((IReadOnlyList<KeyMap>)null);
            neffect.AllowSelection = this.AllowSelection;
            neffect.Color = this.Color;
            neffect.Speed = this.Speed;
            neffect.MaxInterval = this.MaxInterval;
            neffect.MinInterval = this.MinInterval;
            neffect.DefaultInterval = this.DefaultInterval;
            neffect.Opacity = this.Opacity;
            neffect.Delay = this.Delay;
            foreach (LightingItem item in InnerLightings)
            {
                neffect.InnerLightings.Add(item.Clone());
            }
            foreach (LightingItem item in InnerSelectedLightings)
            {
                neffect.InnerSelectedLightings.Add(item.Clone());
            }
            return neffect;
        }
    }
}
