using ValriRex.Common.Communication;
using ValriRex.Model;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace ValriRex.Common.Commands.Presets
{
    public class LoadAllPresetsCommand : Command
    {
        /// <summary>
        /// Index 0 always holds the base preset, followed by the presets in list order. Three
        /// presets give four Base64 strings; an empty list gives just the base.
        /// </summary>
        protected override Task<ValueSet> RunAsync()
        {
            var count = Preset.Presets.Count + 1;
            var vals = new string[count];
            vals[0] = Preset.BasePreset.ToBuffer().ToBase64();

            for (int i = 0; i < count - 1; i++)
            {
                vals[1 + i] = Preset.Presets[i].ToBuffer().ToBase64();
            }            
            return Task.FromResult(vals.Serialize());
        }
    }
}
