/*
 * Runs an app-level request that arrived as a command. RunAsync switches on CommandType and calls
 * the matching AppFunctions or RecordingHelper operation, with Parameter carrying that case's
 * input. Three cases build and return their own serialized reply. Every other case falls through
 * to the base Command.RunAsync reply. ConnectionProvider.CheckConnectionAsync sends one of these
 * with CommandType set to CheckConnection.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using ValriRex.Analytics;
using ValriRex.Common.Communication;
using ValriRex.Common.RPCFunctions;
using ValriRex.Devices;
using System.Security.Principal;
using System.Windows.Forms;
using ValriRex.Model;

namespace ValriRex.Common.Commands
{
    public class AppCommand<T> : Command
    {
        public AppCommandType CommandType { get; set; }
        public T Parameter { get; set; }
        private void OpenKeyAssignment()
        {
            // A Parameter that is not a string, or is null or empty, makes the command do nothing,
            // so no KeyAssignment is built.
            if (!(Parameter is string path) || string.IsNullOrEmpty(path))
            {
                return;
            }


            var keyAssignment = new KeyAssignment { Path = path };
            AppFunctions.OpenKeyAssignment(keyAssignment);

        }
        /// <summary>
        /// Each case that breaks, and any type with no case, gets its reply from base.RunAsync at
        /// the end. Only GetMachineInfo, CheckConnection and CheckSecureBootStatus return early
        /// with a serialized value of their own.
        /// </summary>
        protected override Task<ValueSet> RunAsync()
        {
            switch (CommandType)
            {
                case AppCommandType.Close:
                    AppFunctions.Exit();
                    break;
                case AppCommandType.OpenKeyAssignment:
                    OpenKeyAssignment();
                    break;
                case AppCommandType.GetMachineInfo:
                    AppFunctions.GetMachineInfoAsync();
                    // The reply is built from AnalyticsCenter.MachineInfo as key/value pairs,
                    // serialized into the ValueSet sent back.
                    return Task.FromResult(AnalyticsCenter.MachineInfo.ToKeyValues().Serialize());
                case AppCommandType.SetWindowVisible:
                    // The cast through object unboxes Parameter. A null Parameter throws
                    // NullReferenceException and any non-bool value throws InvalidCastException,
                    // so the sender must pass a bool here.
                    AppFunctions.SetWindowVisible((bool)(object)Parameter);
                    break;
                case AppCommandType.CheckConnection:
                    // The reply is always true. The caller only needs an answer to know the
                    // receiving side is reachable and handling commands.
                    return Task.FromResult(((object)true).Serialize());
                case AppCommandType.ShowColorPicker:
                    AppFunctions.ShowColorPicker();
                    break;
                case AppCommandType.CheckInterferingSoftware:
                    AppFunctions.CheckInterferingSoftwareAsync();
                    break;
                case AppCommandType.KillInterferingSoftware:
                    AppFunctions.KillInterferingSoftwareAsync();
                    break;
                case AppCommandType.ApplyPreset:
                    // Applying a preset here only clears PreviousPresetId to Guid.Empty. No preset
                    // is loaded in this case.
                    AppFunctions.PreviousPresetId = Guid.Empty;
                    break;
                case AppCommandType.CheckSecureBootStatus:
                    return Task.FromResult(((object)AppFunctions.CheckSecureBootStatus()).Serialize());
                case AppCommandType.RequestWin32_RecorderShow:
                    AppFunctions.ShowScreenRecorder();
                    break;
                case AppCommandType.RequestWin32_RecorderSave:
                    // The recorder cases hand Parameter to RecordingHelper.Instance unchanged.
                    // Reset is the only one that takes no input.
                    RecordingHelper.Instance.SaveCurrentProfiles(Parameter);
                    break;
                case AppCommandType.RequestWin32_RecorderDeleteFrames:
                    RecordingHelper.Instance.DeleteFrames(Parameter);
                    break;
                case AppCommandType.RequestWin32_RecorderDeleteProfile:
                    RecordingHelper.Instance.DeleteProfile(Parameter);
                    break;
                case AppCommandType.RequestWin32_RecorderResetProfile:
                    RecordingHelper.Instance.Reset();
                    break;
                default:
                    break;
            }
            return base.RunAsync();
        }
    }
}
