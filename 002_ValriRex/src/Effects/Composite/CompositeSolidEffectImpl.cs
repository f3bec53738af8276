/*
 * Paints every selected lighting with the item's solid color. FramesPerCycle is forced to 1, and
 * Result is rebuilt only on frames where TimePosition is exactly 1. Other frames leave the
 * previous Result untouched.
 */
using ValriRex.Common;

namespace ValriRex.Effects.Composite
{
    public class CompositeSolidEffectImpl : EffectImplBase
    {
        public CompositeSolidEffectImpl(CompositeSolidEffect item) : base(item)
        {
            Color = Common.Color.FromRGB(255, 0, 0);
        }

        public Common.Color Color { get; set; }

        protected override void CalculateMaxFramesInCycle()
        {
            FramesPerCycle = 1;

        }

        public override bool RunEffect()
        {
            base.RunEffect();

            if (TimePosition != 1.0f)
            {
                return true;
            }
            Result.Clear();

            var colorItem = (CompositeSolidEffect)Item;
            // The color is read from the effect item on each rebuild, so a changed item color
            // shows on the next rebuild.
            var color = colorItem.Color.GetSolidColor();
            foreach (var child in Item.SelectedLightings.SafeClone())
            {
                // When AllowSelection is false, every lighting is painted whatever its On flag.
                if (child.On || !colorItem.AllowSelection)
                {
                    var item = child.Clone(true);
                    item.Color = color;
                    Result.Add(item);
                }
            }
            return true;
        }

        public override EffectImplBase Clone()
        {
            return new CompositeSolidEffectImpl((CompositeSolidEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
