/*
 * Handles audio-related commands. RunAsync switches on CommandType: it turns headset game
 * monitoring on or off, asks whether Discord is running, or changes the audio device, using
 * Parameter as that case's input. Only the Discord check returns its own serialized reply. The
 * other cases end in the base Command.RunAsync reply.
 */
using ValriRex.Common.RPCFunctions;
using ValriRex.Devices;
using Windows.Foundation.Collections;
using ValriRex.Common.Communication;
using System.Threading.Tasks;

namespace ValriRex.Common.Commands
{
    public class AudioCommand : Command
    {
        public AudioCommandType CommandType { get; set; }
        public object Parameter { get; set; }
        protected override Task<ValueSet> RunAsync()
        {
            switch (CommandType)
            {
                case AudioCommandType.EnableHeadsetGameMonitoring:
                    // Parameter must be a boxed bool. true starts monitoring and false stops it,
                    // while null or another type throws on the cast.
                    if ((bool)Parameter)
                    {
                        AudioFunctions.StartHeadsetGameMonitoring();
                    }
                    else
                    {
                        AudioFunctions.StopHeadsetGameMonitoring();
                    }
                    break;
                 
                case AudioCommandType.CheckDiscord:
                    // The reply says whether Discord is running.
                    return AudioFunctions.CheckDiscordAsync().ContinueWith(t => ((object)t.Result).Serialize());

                case AudioCommandType.ChangeAudioDevice:
                    // Parameter must be a string or null. Any other type throws
                    // InvalidCastException.
                    AudioFunctions.ChangeDevice((string)Parameter);
                    break;
                default:
                    break;
            }
            return base.RunAsync();
        }
    }
}
