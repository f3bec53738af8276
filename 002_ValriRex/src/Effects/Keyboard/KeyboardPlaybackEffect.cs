/*
 * Defines a looped playback effect that stores a list of lighting frames and a frame interval.
 * Both are appended after the base effect's stream data, and the frames are deep-copied on clone.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardPlaybackEffect : KeyboardEffect
    {
        public int FrameInterval { get; set; }

        /// <summary>
        /// The setter is private, so frames are changed by editing this list in place.
        /// </summary>
        public List<List<LightingItem>> Frames { get; private set; } = new List<List<LightingItem>>();

        public KeyboardPlaybackEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedPlayback;
        }

        public KeyboardPlaybackEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedPlayback;

            Deserialize(reader, version);
        }

        /// <summary>
        /// The reads must mirror Serialize exactly: base data, interval, frame count, then one
        /// persisted-object block per frame. Frames are appended to whatever the list already
        /// holds.
        /// </summary>
        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            FrameInterval = reader.ReadInt32();
            var cnt = reader.ReadInt32();
            for (var i = 0; i < cnt; i++)
            {
                var frame = new List<LightingItem>();
                Utils.DeserializePersistObjects(frame, reader, version);
                Frames.Add(frame);
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(FrameInterval);
            // For two frames, this writes the count 2 and then two blocks in list order.
            writer.Write(Frames.Count);
            for (var i = 0; i < Frames.Count; i++)
            {
                Utils.SerializePersistObjects(Frames[i], writer);
            }
        }

        public override EffectItemBase Clone()
        {
            var r = CloneInto(new KeyboardPlaybackEffect((IReadOnlyList<KeyMap>)null));
            r.FrameInterval = FrameInterval;
            foreach (var frame in Frames)
            {
                // ConvertAll builds a new list of each item's Clone result, so the frames in the
                // copy are separate lists.
                r.Frames.Add(frame.ConvertAll(o => o.Clone()));
            }
            return r;
        }
    }
}
