/*
 * Static functions that answer calls from the front-end window, plus app state shared through
 * static properties. GetMachineInfoAsync acts as the start point: it marks the host Ready, clears
 * UWPSafeClosed and stores the main window handle that SetWindowNormal needs. Exit resets those
 * flags. Close saves everything, shuts down audio, devices, logging and analytics, and then ends
 * the WinForms application. Results go back to the front end as commands through
 * CommandTransporter, covering blocked apps, picked colors, recordings and preset switches. Calls
 * that create forms are marshalled onto the UI thread of MainForm.
 */
using ValriRex.Analytics;
using ValriRex.Audio;
using ValriRex.Common.Commands;
using ValriRex.Common.Communication;
using ValriRex.Common.Telemetry;
using ValriRex.Devices;
using ValriRex.Model;
using ValriRex.VideoCaptureForms;
using Microsoft.Toolkit.Uwp.Notifications;
using Sentry;
using System;
using ValriRex.Common.Native;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Net.Mime;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Linq;
using Microsoft.Win32;

namespace ValriRex.Common.RPCFunctions
{
    public static class AppFunctions
    {
        

        /// <summary>
        /// Matched case-insensitively as a substring of each process file name, so any executable
        /// whose name contains this entry counts as interfering.
        /// </summary>
        static string[] killableNames = new[] { "NGenuity.exe" };
        /// <summary>
        /// Empty, so the unkillable pass in CheckInterferingSoftwareAsync never matches, and the
        /// text after the | separator it sends is always empty.
        /// </summary>
        static string[] unkillableNames = new string[0];

        public static bool Stopped { get; set; }
        public static bool Ready { get; internal set; }
        public static bool WindowVisible { get; set; }
        public static bool Sleeping { get; set; } = false;

        /// <summary>
        /// The preset that was active before a Gamelink switch, kept so ActivePreset can restore
        /// it; Guid.Empty means nothing is remembered.
        /// </summary>
        public static Guid PreviousPresetId { get; set; }
        public static bool UWPSafeClosed { get; set; }

        // ======== Functions Implements ========
        static IntPtr uwpWindowHandle = IntPtr.Zero;

        public static void Exit()
        {
            
            UWPSafeClosed = true;
            Ready = false;
        }

        public static void SaveSettings()
        {
            Preset.SaveAllUpdatedPresets();
            MKW100Preset.Instance.Save();
            // FirstUse is set to false before Settings.Save, so the next start no longer counts as
            // a first use.
            Settings.Instance.FirstUse = false;
            Settings.Instance.Save();

            AnalyticsCenter.ReportAppLifeCycleStatistics();
            AnalyticsCenter.ReportWeeklyStatistics();
            AnalyticsCenter.Flush();
            AnalyticsInfo.Info.Save();

            Logger.WriteLine("Settings Saved.");
        }

        public static void Close()
        {
            var start = DateTime.Now;
            // Stopped is set first, so it already reads true while settings are saved and audio
            // and devices are closed.
            Stopped = true;
            SaveSettings();
            
            HXAudio.Instance.Close();

            SelviTecCenter.Center.StopAllDevices();
            var span = DateTime.Now.Subtract(start);
            Ready = false;
            Logger.StopLogging();
            AnalyticsCenter.GAStopSendingProcess();
            // Application.Exit comes last, after every save and stop call above has returned.
            Application.Exit();
        }

        internal static void RefreshGameList()
        {
            
        }

        public static void StoreMainWindowHandle()
        {
            // Looks up a top-level window by its exact title; if none exists the handle stays
            // IntPtr.Zero and SetWindowNormal does nothing.
            uwpWindowHandle = Win32API.FindWindow(null, "SelviTec NGENUITY");
        }

        internal static void SetWindowNormal()
        {
            if (IntPtr.Zero != uwpWindowHandle)
            {
                // A visible window is only brought to the foreground; a hidden one is shown
                // asynchronously with show command 1 instead.
                if (WindowVisible)
                { 
                    Win32API.SetForegroundWindow(uwpWindowHandle);
                }
                else
                {
                    Win32API.ShowWindowAsync(uwpWindowHandle,1);
                }
            }
        }

        /// <summary>
        /// Has no await, so it runs synchronously on the caller's thread, including the half-second
        /// sleep below.
        /// </summary>
        internal static async Task KillInterferingSoftwareAsync()
        {
            try
            {
                var _processes = Process.GetProcesses();
                var found = false;

                foreach (var process in _processes)
                {
                    // Each process gets its own try, so a process that throws, for example one
                    // that exited mid-scan, is skipped without stopping the scan.
                    try
                    {
                        var name = Utils.GetProcessName(process.Id);
                        if (string.IsNullOrEmpty(name)) continue;

                        var fileName = Path.GetFileName(name);

                        foreach (var killableName in killableNames)
                        {
                            // Example: a process file ngenuity.exe contains NGenuity.exe at index
                            // 0 when case is ignored, so that process is killed.
                            if (fileName.IndexOf(killableName, StringComparison.CurrentCultureIgnoreCase) > -1)
                            {
                                process.Kill();
                                Console.WriteLine($"Killing {name}");
                                found = true;
                            }
                            else if (string.Equals(fileName, killableName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                process.Kill();
                                Console.WriteLine($"Killing {name}");
                                found = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                }

                // After at least one kill, wait half a second and then rescan for devices that are
                // not yet loaded.
                if (found)
                {
                    Thread.Sleep(500);
                    SelviTecCenter.Center.ScanUnloadedDevices();
                }
            }
            catch (Exception)
            {
                
            }
        }

        internal static async Task CheckInterferingSoftwareAsync()
        {
            try
            {
                var _processes = Process.GetProcesses();
                // Matches are collected here instead of killed, into two comma-separated name
                // lists that are sent as one NotifyBlockedApps command only when either list is
                // non-empty.
                var killingSb = new StringBuilder();
                var unkillingSb = new StringBuilder();

                foreach (var process in _processes)
                {
                    try
                    {

                        var name = Utils.GetProcessName(process.Id);
                        if (string.IsNullOrEmpty(name)) continue;

                        var fileName = Path.GetFileName(name);

                        foreach (var killableName in killableNames)
                        {
                            if (fileName.IndexOf(killableName, StringComparison.CurrentCultureIgnoreCase) > -1)
                            {
                                // The separator is added only before the second and later names,
                                // so two matches give NGenuity.exe, NGenuity.exe.
                                if (killingSb.Length > 0) killingSb.Append(", ");
                                killingSb.Append(fileName);
                            }
                            else if (string.Equals(fileName, killableName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (killingSb.Length > 0) killingSb.Append(", ");
                                killingSb.Append(fileName);
                            }
                        }

                        foreach (var unkillableName in unkillableNames)
                        {
                            if (fileName.IndexOf(unkillableName, StringComparison.CurrentCultureIgnoreCase) > -1)
                            {
                                if (unkillingSb.Length > 0) unkillingSb.Append(", ");
                                unkillingSb.Append(fileName);
                            }
                            else if (string.Equals(fileName, unkillableName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (unkillingSb.Length > 0) unkillingSb.Append(", ");
                                unkillingSb.Append(fileName);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                }

                if (killingSb.Length > 0 || unkillingSb.Length > 0)
                {

                    NotifyBlockedApps(killingSb.ToString(), unkillingSb.ToString());
                }
            }
            catch (Exception)
            {
                
            }
        }

        internal static void SetWindowVisible(bool visible)
        {
            WindowVisible = visible;
        }

        internal static async Task ShowDownloadAPODriverDialogAsync(string link)
        {
            CommandTransporter.SendCommandAsync(new AppCommand<string>
            {
                CommandType = AppCommandType.ShowDownloadAPODriverDialog,
                Parameter = link
            });
        }

        internal static void ShowColorPicker()
        {
            // MainForm.CurrentForm owns the dropper; the action is posted with BeginInvoke when
            // called off the form's UI thread, because WinForms controls must be created and shown
            // on that thread.
            var form = MainForm.CurrentForm;

            Action action = delegate
            {
                var dropper = new EyeDropper();
                dropper.ColorPicked += Dropper_ColorPicked;

                dropper.Show(form);
            };

            if (form.InvokeRequired)
            {
                form.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        private static void Dropper_ColorPicked(object sender, System.Drawing.Color e)
        {
            (sender as EyeDropper).ColorPicked -= Dropper_ColorPicked;
            // Only R, G and B are copied, so the alpha of the picked System.Drawing.Color is
            // dropped.
            var c = Color.FromRGB(e.R, e.G, e.B);
            CommandTransporter.SendCommandAsync(new AppCommand<Color>
            {
                CommandType = AppCommandType.ShowColorPicker,
                Parameter = c
            });
        }

        internal static async Task<Dictionary<string, string>> GetMachineInfoAsync()
        {
            // Because the handle is stored here, SetWindowNormal only has an effect after this
            // call has run at least once.
            Ready = true;
            UWPSafeClosed = false;
            StoreMainWindowHandle();
            return AnalyticsCenter.MachineInfo;
        }

        internal static void OpenKeyAssignment(KeyAssignment ka)
        {
        }

        internal static void ActivePreset(Guid presetId, string gamelink)
        {
            // Guid.Empty asks to restore the preset saved in PreviousPresetId; that id is cleared
            // as it is taken, even if the switch below is then skipped.
            bool previousSelected = false;
            if (Guid.Empty.Equals(presetId))
            {
                if (!Guid.Empty.Equals(PreviousPresetId))
                {
                    presetId = PreviousPresetId;
                    PreviousPresetId = Guid.Empty;
                    previousSelected = true;
                }
            }

            if (Preset.CurrentPreset.ID == presetId)
            {
                return;
            }

            
            if (!Settings.Instance.GamelinkActived)
            {
                return;
            }

            var preset = Preset.FindPresetByID(presetId);
            // Switches only to a known preset and only while the app window is hidden, so an open
            // window never has its preset changed here.
            if(preset!=null && !WindowVisible)
            {
                // The previous preset is remembered only on the first switch, so a chain of
                // switches restores the original. Example: on A, a switch to B stores A; a later
                // switch to C keeps A; then Guid.Empty returns to A and clears the stored id.
                if (!previousSelected && Guid.Empty.Equals(PreviousPresetId))
                {
                    PreviousPresetId = Preset.CurrentPreset.ID;
                }

                Preset.CurrentPreset = preset;
                AnalyticsCenter.ReportInfo( "Actived Gamelink ", new Dictionary<string, object>
                {
                    ["Executable"]=System.IO.Path.GetFileName( gamelink)
                });
                // The front end is told about the new current preset through a SetCurrentPreset
                // command carrying its id.
                CommandTransporter.SendCommandAsync<Commands.Presets.PresetCommand>(
                    new Commands.Presets.PresetCommand
                    {
                        CommandType = Commands.Presets.PresetCommandType.SetCurrentPreset,
                        PresetId = presetId
                    });
            }

           
        }

        internal static void ReloadDevices()
        {
           CommandTransporter.SendCommandAsync(new AppCommand<object>
            {
                CommandType = AppCommandType.ReloadDevices,
            });
        }

        internal static void NotifyBlockedApps(string killableGamelist, string unkillableGamelist)
        {
            // Both lists travel in one string joined by |, for example NGenuity.exe| when only
            // killable names matched.
            CommandTransporter.SendCommandAsync(new AppCommand<string>
            {
                CommandType = AppCommandType.NotifyBlockedApps,
                Parameter = killableGamelist + "|" + unkillableGamelist
            });
        }

        internal static bool CheckSecureBootStatus()
        {
            int defaultValue = 0;
            string subkey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecureBoot\State";
            string valueName = "UEFISecureBootEnabled";
            bool result = false;
            try
            {
                // Registry.GetValue returns the default 0 when the value is missing and null when
                // the key is missing, so either case leaves result false.
                object value = Registry.GetValue(subkey, valueName, defaultValue);
                if (value != null && defaultValue == 0)
                {
                    // The value is read back as an int; anything above 0 counts as enabled, and a
                    // failed read or cast ends in the catch, which returns false.
                    result = (int)value > 0;
                }
            }
            catch (Exception)
            {
               
            }
            return result;
        }

        internal static void ShowScreenRecorder()
        {
            var form = MainForm.CurrentForm;

            Action action = delegate
            {
                // The recorder is created on the UI thread like the color dropper, and its two
                // events drive RecordingHelper and the reply to the front end.
                var recorder = new CaptureForm();
                recorder.RecordStarting += CaptureForm_StartRecording;
                recorder.RecordCompleted += CaptureForm_RecordCompleted;

                recorder.Show(form);
            };

            if (form.InvokeRequired)
            {
                form.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        private static async void CaptureForm_RecordCompleted(bool recored)
        {
           // True means frames were captured: the recording is finished and its frames id is sent
           // so the front end can offer saving, while false asks for the normal window instead.
           if(recored)
            {
                RecordingHelper.Instance.RecordCompleted(); 
                var filesID = RecordingHelper.Instance.GetCurrentFramesID();
                await CommandTransporter.SendCommandAsync(new AppCommand
                {
                    CommandType = AppCommandType.RequestUWP_RecorderSaveShow,
                    Parameter= filesID
                });
            }
           else
            {
                await CommandTransporter.SendCommandAsync(new AppCommand
                {
                    CommandType = AppCommandType.RequestUWP_NormalWindow,
                });
            }
        }

        private static void CaptureForm_StartRecording(Rectangle captureRect)
        {
            // Recording starts on the screen rectangle reported by the capture form.
            RecordingHelper.Instance.StartRecording(captureRect);
        }



        /// <summary>
        /// Serializes against the DataContract of the static type T; a null object gives null
        /// rather than an empty array.
        /// </summary>
        public static byte[] Object2Buffer<T>(this T currentObject)
          where T : class
        {
            if (currentObject == null)
                return null;

            using (var stream = new MemoryStream())
            {
                var dcs = new DataContractSerializer(typeof(T));
                dcs.WriteObject(stream, currentObject);
                return stream.ToArray();
            }
        }
    }
}
