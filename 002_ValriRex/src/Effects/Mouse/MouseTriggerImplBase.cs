/*
 * Common base for mouse trigger implementations; it adds nothing of its own.
 */
namespace ValriRex.Effects.Mouse
{
    public abstract class MouseTriggerImplBase : TriggerEffectImplBase
    {
        public MouseTriggerImplBase(EffectItemBase item)
            : base(item)
        {
        }
    }
}
