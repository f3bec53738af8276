/*
 * Forwards one generic request to the shared HXAudio instance, choosing by CommandType between
 * loading a prop file, writing a setting and reading one. Parameter's runtime type has to match
 * the command: a string for LoadPropFile, a List of EQSetting for SetEQBand, and any other set
 * command passes it through as it is. Set requests and prop file loads end with the base command's
 * result, and only get requests bypass base.RunAsync.
 */
using Libs.NGeniousAudio.IPCService;
using Libs.NGeniousAudio.Toolbox;
using ValriRex.Audio;
using ValriRex.Common.Communication;
using ValriRex.Model.Headset;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using Windows.UI.Notifications;

namespace ValriRex.Common.Commands.Audio
{
    public class APOCommand<T> : Command
    {
        /// <summary>
        /// Command types numbered up to this value are set requests, except GetProcessingMode and
        /// GetSpeakerGain, and the others are get requests. LoadPropFile is checked first, whatever
        /// its number.
        /// </summary>
        private const int LastSetCommandType = 13;

        public APOCommandType CommandType { get; set; }
        public string DeviceId { get; set; }
        public int Mode { get; set; }
        public T Parameter { get; set; }

        protected override Task<ValueSet> RunAsync()
        {
            HXAudio apo = HXAudio.Instance;
            if(CommandType == APOCommandType.LoadPropFile)
            {
                // Casting through object lets a generic T be cast to string, and it throws at run
                // time if Parameter isn't one.
                apo.ApplyPropFile((string)(object)Parameter);
            }
            else if ((int)CommandType <= LastSetCommandType && CommandType != APOCommandType.GetProcessingMode && CommandType != APOCommandType.GetSpeakerGain)
            {
                if(CommandType == APOCommandType.SetEQBand)
                {
                    ((List<EQSetting>)(object)Parameter).ForEach(o =>
                    {
                        // Sends one set call per band, each with its band id and with filter type,
                        // gain, Q and centre frequency converted to the driver's types; an empty
                        // list sends nothing.
                        apo.APOSetCommand(CommandType, DeviceId, (DSP_MODE)Mode, new object[] { (uint)o.BandID, new EQ_BAND_SETTING()
                        {
                            eFilterType = (EQ_FILTER)o.FilterType,
                            fGain = o.Gain,
                            fQ = (float)o.QFactor,
                            uCentFreq = (uint)o.Frequency
                        }});
                    });
                }
                else
                {
                    // Any other set command gets Parameter wrapped as the single argument,
                    // whatever its type.
                    apo.APOSetCommand(CommandType, DeviceId, (DSP_MODE)Mode, new object[] { Parameter });
                }
            }
            else
            {
                // The value read is the reply.
                return Task.FromResult(apo.APOGetCommand<object>(CommandType, DeviceId, (DSP_MODE)Mode).Serialize());
            }
            return base.RunAsync();
        }
    }
}
