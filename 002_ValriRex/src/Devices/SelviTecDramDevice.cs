using ValriRex.Common;
using ValriRex.DRAM;
using ValriRex.Effects;
using ValriRex.Effects.DRAM;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ValriRex.Devices
{
    /// <summary>
    /// Memory modules as one lighting device: five lights per populated slot of DramInfo, X the
    /// light on the module (0 to 4) and Y the slot.
    /// </summary>
    public class SelviTecDramDevice : SelviTecDevice
    {
        const int LEDS_PER_MODULE = 5;

        /// <summary>
        /// The last frame written, one "RRGGBB" per light, so an unchanged frame is not logged
        /// again.
        /// </summary>
        private string _lastFrame;

        public SelviTecDramDevice()
        {
            DeviceType = SelviTecDeviceType.DRAM;
            Model = SelviTecDeviceModel.DramPredator;
            CanLink = false;

            // Only the first 8 slots are modules; values 1 to 239 mark a populated slot, as in
            // DramInfo.GetAvailableShots.
            for (int slot = 0; slot < 8; slot++)
            {
                var value = DramInfo.Info.Slots[slot];
                if (value > 0 && value < 240)
                {
                    for (int led = 0; led < LEDS_PER_MODULE; led++)
                    {
                        Keys.Add(new KeyMap(KeyCode.TopLed1, led * 30, slot * 40, 24, 30, slot, led));
                    }
                }
            }
        }

        public override EffectImplBase CreateEffect(EffectItemBase e)
        {
            EffectImplBase effectImpl = null;
            DramEffect eff = (DramEffect)e;

            switch (eff.Type)
            {
                case DramEffectType.LoopedSolid:
                    effectImpl = new DramSolidEffectImpl(eff);
                    break;
                case DramEffectType.LoopedBounce:
                    effectImpl = new DramBounceEffectImpl(eff);
                    break;
                case DramEffectType.LoopedBreathing:
                    effectImpl = new DramBreathingEffectImpl(eff);
                    break;
                case DramEffectType.LoopedCycle:
                    effectImpl = new DramColorCycleEffectImpl(eff);
                    break;
                case DramEffectType.LoopedBlink:
                    effectImpl = new DramBlinkEffectImpl(eff);
                    break;
                case DramEffectType.LoopedHeartbeat:
                    effectImpl = new DramHeartbeatEffectImpl(eff);
                    break;
                case DramEffectType.LoopedRainbow:
                    effectImpl = new DramRainbowEffectImpl(eff);
                    break;
                case DramEffectType.LoopedComet:
                    effectImpl = new DramCometEffectImpl(eff);
                    break;
            }
            return effectImpl;
        }

        public override void ApplyEffects()
        {
            base.ApplyEffects();

            // The effects scale themselves by Settings.DramBrightness, so no brightness is sent.
            if (Preset != null)
            {
                foreach (DramEffect eff in Preset.Dram.Effects)
                {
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
            }
        }

        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            SetLightings(Keys);
        }

        public override void SetAllLEDOff()
        {
            lock (Keys)
            {
                foreach (var key in Keys)
                {
                    key.Color = Color.FromRGB(0, 0, 0);
                }
            }
            SetLightings(Keys);
        }

        /// <summary>
        /// No module access exists here, so each changed frame is written to the log, one line per
        /// slot.
        /// </summary>
        public override void SetLightings(IList<KeyMap> keys)
        {
            var frame = new StringBuilder();
            lock (keys)
            {
                foreach (var slot in keys.GroupBy(k => k.Row))
                {
                    frame.Append($" slot{slot.Key}:");
                    foreach (var key in slot.OrderBy(k => k.Column))
                    {
                        frame.Append($" {key.Color.R:X2}{key.Color.G:X2}{key.Color.B:X2}");
                    }
                }
            }
            var text = frame.ToString();
            if (text != _lastFrame)
            {
                _lastFrame = text;
                Logger.WriteLine($"DRAM{text}");
            }
        }
    }
}
