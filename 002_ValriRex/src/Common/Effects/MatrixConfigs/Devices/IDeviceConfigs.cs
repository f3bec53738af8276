/*
 * Contract for a device's matrix settings: read the current MatrixConfigsBase, report which
 * MatrixEffects value applies, and replace the settings.
 */
using ValriRex.Common.Effects.MatrixConfigs.Commons;
using ValriRex.Common.Effects.MatrixConfigs.Effects;

namespace ValriRex.Common.Effects.MatrixConfigs.Devices
{
    public interface IDeviceConfigs
    {
        MatrixConfigsBase GetConfigs();

        MatrixEffects GetEffect();

        void UpdateConfigs(MatrixConfigsBase configs);
    }
}
