using ValriRex.Common.RPCFunctions;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
namespace ValriRex.Common.Commands
{
    public class WindowsShortcutCommand : Command
    {
        public WindowsShortcutCommandType CommandType { get; set; }

        /// <summary>
        /// Maps each shortcut type to its function. Unlisted values do nothing, and no response is
        /// ever sent.
        /// </summary>
        protected override Task<ValueSet> RunAsync()
        {
            switch (CommandType)
            {
                case WindowsShortcutCommandType.MuteMicrophone:
                    WindowsShortcutFunctions.MuteMicrophone();
                    break;
                case WindowsShortcutCommandType.MuteAll:
                    WindowsShortcutFunctions.MuteAll();
                    break;
                case WindowsShortcutCommandType.MicVolumeDown:
                    WindowsShortcutFunctions.MicVolumeDown();
                    break;
                case WindowsShortcutCommandType.MicVolumeUp:
                    WindowsShortcutFunctions.MicVolumeUp();
                    break;
                case WindowsShortcutCommandType.VolumeUp:
                    WindowsShortcutFunctions.VolumeUp();
                    break;
                case WindowsShortcutCommandType.VolumeDown:
                    WindowsShortcutFunctions.VolumeDown();
                    break;
                case WindowsShortcutCommandType.Mute:
                    WindowsShortcutFunctions.Mute();
                    break;
                case WindowsShortcutCommandType.PlayPause:
                    WindowsShortcutFunctions.PlayPause();
                    break;
                case WindowsShortcutCommandType.NextTrack:
                    WindowsShortcutFunctions.NextTrack();
                    break;
                case WindowsShortcutCommandType.PreviousTrack:
                    WindowsShortcutFunctions.PreviousTrack();
                    break;
                case WindowsShortcutCommandType.StopPlayer:
                    WindowsShortcutFunctions.StopPlayer();
                    break;
                case WindowsShortcutCommandType.OpenControlPanel:
                    WindowsShortcutFunctions.OpenControlPanel();
                    break;
            }
            return base.RunAsync();
        }
    }
}
