/*
 * Defines a paint effect on top of the solid effect that enables per-key selection. When the
 * effect is moved to a device with no prior selection, it starts with the W, A, S and D keys
 * selected.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardPaintEffect : KeyboardSolidEffect
    {

        public KeyboardPaintEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedPaint;
            AllowSelection = true;
        }

        /// <summary>
        /// There is no Deserialize call here because the solid effect's reader constructor already
        /// makes one.
        /// </summary>
        public KeyboardPaintEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedPaint;
            AllowSelection = true;
        }

        protected override void SetupDefaultValues()
        {
            base.SetupDefaultValues();
        }

        public override void ChangeDevice(SelviTecDevice device)
        {
            // Emptiness is captured before base.ChangeDevice runs. Afterward the list may be
            // filled, and the check could no longer tell a first setup from a kept selection.
            var selectedEmpty = InnerSelectedLightings.Count == 0;
            base.ChangeDevice(device);
            if (selectedEmpty)
            {
                // Every entry is assigned, so keys other than W, A, S and D are switched off
                // rather than left as they were.
                InnerSelectedLightings.ForEach(o =>
                    o.On = (o.Key == KeyCode.W
                    || o.Key == KeyCode.A
                    || o.Key == KeyCode.S
                    || o.Key == KeyCode.D));
            }
        }

        public override EffectItemBase Clone()
        {
            return CloneInto(new KeyboardPaintEffect((IReadOnlyList<KeyMap>)null));
        }
    }
}
