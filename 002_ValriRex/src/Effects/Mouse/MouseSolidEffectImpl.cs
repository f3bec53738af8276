/*
 * Shows each chosen mouse lighting in its own colour as a one-frame effect: the cycle is fixed at
 * a single frame, and Result is rebuilt only when TimePosition equals exactly 1.
 */
using ValriRex.Common;

namespace ValriRex.Effects.Mouse
{
    public class MouseSolidEffectImpl : EffectImplBase
    {
        public override EffectImplBase Clone()
        {
            return new MouseSolidEffectImpl((MouseSolidEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public MouseSolidEffectImpl(EffectItemBase item)
            : base(item)
        {
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            // On any other time position the method returns true and leaves the previous Result as
            // it is.
            if (this.TimePosition != 1)
            {
                return true;
            }

            Result.Clear();

            var effect = (MouseSolidEffect)this.Item;

            foreach (var l in this.Item.SelectedLightings.SafeClone())
            {
                if (l.On == true || !effect.AllowSelection)
                {
                    var clone = l.Clone(true);
                    clone.Color = l.Color;

                    Result.Add(clone);
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the base frame calculation with a single frame per cycle.
        /// </summary>
        protected override void CalculateMaxFramesInCycle()
        {
            this.FramesPerCycle = 1;
        }
    }
}
