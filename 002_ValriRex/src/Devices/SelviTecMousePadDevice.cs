/*
 * Models a mousepad device with no data of its own beyond the base device record, building its
 * lighting effects from the active preset or the base preset. Only breathing, cycle, solid and
 * wave effects produce an engine effect; other types give null and are skipped. After the effects
 * are added, the saved mousepad brightness is applied again.
 */
using ValriRex.Common;
using ValriRex.Effects;
using ValriRex.Effects.MousePad;
using System;
using System.Collections.Generic;

namespace ValriRex.Devices
{
    public class SelviTecMousePadDevice : SelviTecDevice
    {
        public SelviTecMousePadDevice()
        {
            DeviceType = SelviTecDeviceType.Mousepad;
            CanLink = true;
        }

        /// <summary>
        /// No mousepad-specific fields are written, so the record is the base layout alone.
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter bw)
        {
            base.Serialize(bw);
        }

        public override void Deserialize(System.IO.BinaryReader br, int version)
        {
            base.Deserialize(br, version);
        }

        public override void UpdateName()
        {
            base.UpdateName();

            var baseName = Utils.GetResourceString("Mousepad");

            Name =
                SelviTecCenter.Center.GetNewDeviceName(baseName);
        }

        public override EffectImplBase CreateEffect(EffectItemBase e)
        {
            EffectImplBase effectImpl = null;
            // Throws InvalidCastException if the item is not a MousePadEffect.
            MousePadEffect eff = (MousePadEffect)e;

            switch (eff.Type)
            {
                case MousePadEffectType.LoopedBreathing:
                    effectImpl = new MousePadBreathingEffectImpl(eff);
                    break;
                case MousePadEffectType.LoopedCycle:
                    effectImpl = new MousePadColorCycleEffectImpl(eff);
                    break;
                case MousePadEffectType.LoopedSolid:
                    effectImpl = new MousePadSolidEffectImpl(eff);
                    break;
                case MousePadEffectType.LoopedWave:
                    effectImpl = new MousePadWaveEffectImpl(eff);
                    break;
                // Pulse and triggered-mouse types leave effectImpl null, so they are never shown
                // on this device.
                case MousePadEffectType.LoopedPulse:
                    break;
                case MousePadEffectType.TriggeredMouse:
                    break;
            }
            return effectImpl;
        }

        public override void ApplyEffects()
        {
            base.ApplyEffects();

            // Unlike the other devices, this reads Preset directly rather than GetSafePreset, and
            // does nothing when it is null.
            if (Preset != null)
            {
                List<MousePadEffect> mousePadEffects = null;
                if (Preset.Mousepad.UseBaseEffects)
                {
                    mousePadEffects = ValriRex.Model.Preset.BasePreset.Mousepad.Effects;
                }
                else
                {
                    mousePadEffects = Preset.Mousepad.Effects;
                }

                foreach (MousePadEffect eff in mousePadEffects)
                {
                    // Every effect, visible or not, is bound to this device before the visibility
                    // check.
                    eff.ChangeDevice(this);

                    if (eff.Visible)
                    {
                        EffectImplBase effImpl = CreateEffect(eff);
                        if (effImpl != null)
                        {
                            Engine.AddEffect(effImpl);
                        }
                    }
                }
                // The stored mousepad brightness is reapplied after the effects are added, and
                // only when a preset exists.
                ChangeBrightness(ValriRex.Model.Settings.Instance.MousePadBrightness);
            }
        }

        public override void SetAllLEDOff()
        {
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
        }
    }
}
