/*
 * Contract for matrix effect settings: Init writes defaults onto an effect, and Serialize and
 * Deserialize turn a config into bytes and back into a new instance.
 */
using ValriRex.Effects;

namespace ValriRex.Common.Effects.MatrixConfigs.Effects
{
    public abstract class MatrixConfigsBase
    {
        public abstract void Init(EffectItemBase keybaordConfigs);

        public abstract MatrixConfigsBase Deserialize(byte[] buffers);

        public abstract byte[] Serialize(MatrixConfigsBase config);
    }
}
