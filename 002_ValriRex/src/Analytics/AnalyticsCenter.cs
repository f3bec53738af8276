/*
 * Collects usage and diagnostic telemetry and sends it to Google Analytics, through the
 * Measurement Protocol library, and to Sentry. Google Analytics hits take one of two paths.
 * GAEvent and GAScreenView put requests on a queue that a long-running background task posts one
 * at a time. The GACreate/GAModify/GAUpdate methods instead keep requests in a GUID-keyed batch
 * dictionary while the user edits settings, and GAStartSendingBatchRequests later posts them in
 * groups of 20. Sentry setup first gathers machine details through wmic into shared static state
 * (_machineInfo, SysInfo, tagInfos) and installs exception handlers. Report methods then build
 * Sentry events from presets, UI counters and exceptions. Most public report and request methods
 * do nothing when Settings.Instance.EnableAnalytics is off.
 */
using GoogleMeasurementProtocol;
using GoogleMeasurementProtocol.Parameters;
using GoogleMeasurementProtocol.Parameters.AppTracking;
using GoogleMeasurementProtocol.Parameters.ContentInformation;
using GoogleMeasurementProtocol.Parameters.CustomDimensions;
using GoogleMeasurementProtocol.Parameters.EventTracking;
using GoogleMeasurementProtocol.Parameters.General;
using GoogleMeasurementProtocol.Parameters.SystemInfo;
using GoogleMeasurementProtocol.Parameters.User;
using GoogleMeasurementProtocol.Requests;
using ApplicationId = GoogleMeasurementProtocol.Parameters.AppTracking.ApplicationId;
using ValriRex.Common;
using ValriRex.Common.Native;
using ValriRex.Devices;
using ValriRex.Effects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using ValriRex.Effects.Composite;
using ValriRex.Effects.DRAM;
using ValriRex.Effects.Headset;
using ValriRex.Effects.Keyboard;
using ValriRex.Effects.Microphone;
using ValriRex.Effects.Mouse;
using ValriRex.Effects.MousePad;
using ValriRex.Model;
using ValriRex.Model.Headset;
using Sentry;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using Windows.ApplicationModel;
using System.Net.Http;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace ValriRex.Analytics
{
    /// <summary>
    /// Every member that does work is static, and the public constructor creates an object that
    /// holds nothing, so callers use the class members directly.
    /// </summary>
    public class AnalyticsCenter
    {
        #region 【变量/属性】

        #region 【常量】

        /// <summary>
        /// Environment label given to Sentry twice: as SentryOptions.Environment in
        /// SetupAnalyticsCenter4Sentry, and as an "environment" tag in both that method and
        /// SetupExtraInfo.
        /// </summary>
        private const String ENVIRONMENT = "Public Beta";

        #endregion


        #region 【base info for sentry】

        /// <summary>
        /// Last startup step recorded by SetLastBootStep. SentryReportFatal attaches it as the
        /// bootStep tag, so a crash report shows how far startup got.
        /// </summary>
        private static int bootStep = 0;
        /// <summary>
        /// Rolling log of recent UI action names, capped at MAX_UI_ACTION_ENTRIES by LogUIAction.
        /// SentryReportFatal turns each entry into a ui.actionN tag, oldest first.
        /// </summary>
        private static List<String> uiActions = new List<String>();
        /// <summary>
        /// Cap on uiActions. GASendingProcess also uses it as the number of one-second polls it
        /// makes while waiting for SysInfo.id, so changing it also changes that start-up wait,
        /// currently up to 10 seconds.
        /// </summary>
        private const int MAX_UI_ACTION_ENTRIES = 10;

        #endregion


        #region 【asynchronized process GoogleAnanlytics events】

        /// <summary>
        /// Cancelled by GAStopSendingProcess. The loop in GASendingProcess checks it once per pass
        /// and, after leaving the loop, clears s_GARequestHelper.
        /// </summary>
        private static readonly CancellationTokenSource s_cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Guards creation of s_GARequestHelper inside Instance. The request queue is locked on the
        /// queue object itself, not on this.
        /// </summary>
        private static readonly object s_locker = new object();
        /// <summary>
        /// Requests built by GAEvent and GAScreenView. GASendingProcess dequeues them one at a
        /// time, adds the client id and posts them. Enqueue and dequeue both lock on this queue.
        /// </summary>
        private static readonly Queue<IGoogleAnalyticsRequest> s_requests = new Queue<IGoogleAnalyticsRequest>();
        /// <summary>
        /// Pending batch requests keyed by GUID until GAStartSendingBatchRequests posts them. The
        /// GUID is either new or the ID of the effect, key assignment or equalizer preset being
        /// edited, so repeated edits of one item update a single entry through GAModifyRequest
        /// rather than adding more. Values can be null, because EventCreator returns null when
        /// IsSendData is false and GACreateRequest stores whatever it returns.
        /// </summary>
        private static readonly Dictionary<Guid, IGoogleAnalyticsRequest> s_batchRequests = new Dictionary<Guid, IGoogleAnalyticsRequest>();
        /// <summary>
        /// This and the next six dictionaries map a batch GUID to its event action, one dictionary
        /// per category. AddRequestGuid fills them, RemoveRequests uses one to drop a whole
        /// category from s_batchRequests, and RemoveRequestGuid clears a single GUID from all
        /// seven.
        /// </summary>
        private static Dictionary<Guid, String> _keyboardGuids = new Dictionary<Guid, String>();
        private static Dictionary<Guid, String> _mouseGuids = new Dictionary<Guid, String>();
        private static Dictionary<Guid, String> _headsetGuids = new Dictionary<Guid, String>();
        private static Dictionary<Guid, String> _microphoneGuids = new Dictionary<Guid, String>();
        private static Dictionary<Guid, String> _mousepadGuids = new Dictionary<Guid, String>();
        private static Dictionary<Guid, String> _lightSyncGuids = new Dictionary<Guid, String>();
        private static Dictionary<Guid, String> _settingGuids = new Dictionary<Guid, String>();
        /// <summary>
        /// Maps readable dimension names to Google Analytics custom dimension indexes 1 to 37.
        /// EventCreator and GAModifyRequest look up each key of the caller's dictionary here, so a
        /// key not listed raises KeyNotFoundException in those lookups. GASendSysInfo and
        /// GAStartSendingBatchRequests also use it to find the indexes of the user-scope entries.
        /// </summary>
        public static readonly Dictionary<String, Byte> customDimMap = new Dictionary<String, Byte>
        {
            // session scope
            { "Datetime",       1},
            { "Switch",         2},
            { "Device selected",3},
            { "Scale",          4},
            { "Game mode",      5},
            { "Selection",      6},
            { "Opacity",        7},
            { "Color",          8},
            { "Speed",          9},
            { "Angle",          10},
            { "Assignee",       11},
            { "Assignment",     12},
            { "Play mode",      13},
            { "Saved profile",  14},
            { "Polling rate",   15},
            { "DPI",            16},
            { "Polar pattern",  17},
            { "Delay",          18},
            { "Current page",   19},
            { "Gamelink",       20},
            { "Frequency bands",21},
            { "Devices",        22},

            // user scope
            { "Client ID",      23 },
            { "CPU ID",         24 },
            { "CPU model",      25 },
            { "Motherboard SN", 26 },
            { "Motherboard model", 27 },
            { "MAC address",    28 },
            { "DRAM model",     29 },
            { "DRAM size",      30 },
            { "GPU model",      31 },
            { "GPU memory size",32 },
            { "System model",   33 },
            { "OS build",       34 },
            { "OS region",      35 },
            { "OS language",    36 },
            { "Time zone",      37 }
        };
        /// <summary>
        /// Custom metric indexes, used when a caller's custom dictionary holds Decimal values. Only
        /// "Lifetime", at index 1, is defined, so any other metric name fails the lookup.
        /// </summary>
        public static readonly Dictionary<String, Byte> customMecMap = new Dictionary<String, Byte>
        {
            { "Lifetime",       1 }
        };

        #endregion


        #region 【sentry】
        /// <summary>
        /// Tags added to every event from SentryReportException. SetupExtraInfo fills it from
        /// machine info. During its ConfigureScope callback it removes the keys it moves into
        /// Sentry contexts (user, motherboard, cpu, memorysize, screenResolution, gpuName,
        /// gpuMemorySize), so only the remaining keys become tags.
        /// </summary>
        private static Dictionary<String, String> tagInfos = new Dictionary<String, String>();
        /// <summary>
        /// Taken from the "user" entry in SetupExtraInfo and set as the Sentry user name when it is
        /// not empty.
        /// </summary>
        private static String username = String.Empty;
        /// <summary>
        /// Argument string for the next QueryWMICResults call. QueryWMIC sets it, and
        /// GetMachineInfo sets it directly before calling QueryWMICResults. Because every query
        /// goes through this one static field, each call depends on the field being set immediately
        /// before it.
        /// </summary>
        private static String wmic_args = String.Empty;
        #endregion


        #region 【方法】

        #region 【mouskbd】

        /// <summary>
        /// Records the startup stage for crash reports. It also refreshes lastActionTime, so
        /// crashDuration counts from the latest boot step when no UI action has come after it.
        /// </summary>
        public static void SetLastBootStep(Int32 step)
        {
            bootStep = step;
            lastActionTime = DateTime.Now;
            Logger.WriteLine($"boot.step {step}");
        }

        /// <summary>
        /// Appends an action to the rolling list, dropping the oldest first when the list is full.
        /// Example: after actions A1 to A10, logging A11 removes A1, leaving A2 to A11. A fatal
        /// event then tags ui.action0 = A2 through ui.action9 = A11.
        /// </summary>
        public static void LogUIAction(String action)
        {
            lastActionTime = DateTime.Now;
            if (uiActions.Count >= MAX_UI_ACTION_ENTRIES)
            {
                uiActions.RemoveAt(0);
            }
            uiActions.Add(action);

        }




        /// <summary>
        /// Time of the last boot step or UI action. SentryReportFatal reports the seconds since
        /// then as crashDuration. Before either call it holds DateTime.MinValue, which gives a very
        /// large duration.
        /// </summary>
        static private DateTime lastActionTime;


        /// <summary>
        /// Adds one tag per key assignment, keyed assign.&lt;kind&gt;.&lt;key&gt;, to the device
        /// summary. Assignment types not listed here, such as FunctionLock or FNKey, add nothing.
        /// info.Add needs every key to be new, so a key already present raises ArgumentException.
        /// ReportDeviceSettings catches that and reports it as an exception.
        /// </summary>
        private static void FillKeyAssignmentInfo(Dictionary<String, object> info, List<KeyAssignment> assignments, List<Macro> macros)
        {
            foreach (var ka in assignments)
            {
                switch (ka.AssignmentType)
                {
                    case AssignmentType.KeyboardFunction:
                        info.Add($"assign.keyboard.{ka.Key}", ka.KeyboardFunction.ToString());
                        break;
                    case AssignmentType.MouseFunction:
                        info.Add($"assign.mouse.{ka.Key}", ka.MouseFunction.ToString());
                        break;
                    case AssignmentType.Multimedia:
                        info.Add($"assign.multimedia.{ka.Key}", ka.Multimedia.ToString());
                        break;
                    case AssignmentType.Macro:
                        if (macros != null)
                        {
                            // Finds the macro by ID. A missing macro, or a null macro list, adds
                            // no tag for that key.
                            var macro = macros.FirstOrDefault(o => o.ID == ka.MacroID);
                            if (macro != null)
                            {
                                // Only the number of macro items is reported, not the keys they
                                // press.
                                info.Add($"assign.macro.{ka.Key}", $"MacroLength: {macro.Items.Count}");
                            }
                        }
                        break;
                    case AssignmentType.WindowsShortcut:
                        info.Add($"assign.windowsshortcut.{ka.Key}", ka.WindowsShortcut.ToString());
                        break;
                    case AssignmentType.Open:
                        info.Add($"assign.open.{ka.Key}", ka.Open.ToString());
                        break;
                    case AssignmentType.Disabled:
                        info.Add($"assign.disable.{ka.Key}", "Disabled");
                        break;
                    default:
                        break;
                }
            }


        }

        #endregion


        #region 【sentry event report methods】

        /// <summary>
        /// Startup entry point. All the work is done by SetupAnalyticsCenter4Sentry: it collects
        /// machine info, initialises Sentry and installs exception handlers. The Google Analytics
        /// sender starts separately, the first time Instance is read.
        /// </summary>
        public static void SetupAnalyticsCenter()
        {
            SetupAnalyticsCenter4Sentry();
        }

        public static void DestroyAnalyticsCenter()
        {

        }

        /// <summary>
        /// Builds one Info event from the AnalyticsUIInfo singleton: session length in whole
        /// minutes, the auto-start flag and the navigation counters. Example: a start at 10:00:00
        /// and a stop at 10:47:50 give 47.83 minutes, which the Int32 cast truncates to 47.
        /// </summary>
        private static void SentryReportUIStatistics()
        {
            var info = new Dictionary<String, object>();
            AnalyticsUIInfo saved = AnalyticsUIInfo.Instance;
            info.Add("duration-min", (Int32)(saved.AppStoppedTime.Subtract(saved.AppStartTime).TotalMinutes));
            info.Add("auto-started", saved.AutoStarted);
            info.Add("nav-headset-audio", saved.HeadsetAudio);
            info.Add("nav-headset-buttons", saved.HeadsetButtons);
            info.Add("nav-home", saved.Home);
            info.Add("nav-settings", saved.Settings);
            info.Add("nav-keyboard-keys", saved.KeyboardKeys);
            info.Add("nav-keyboard-lights", saved.KeyboardLights);
            info.Add("nav-memory-lights", saved.MemoryLights);
            info.Add("nav-microphone-lights", saved.MicrophoneLights);
            info.Add("nav-microphone-audio", saved.MicrophoneAudio);
            info.Add("nav-mouse-keys", saved.MouseKeys);
            info.Add("nav-mouse-lights", saved.MouseLights);
            info.Add("nav-mouse-sensor", saved.MouseSensor);
            info.Add("nav-mousepad-lights", saved.MousepadLights);

            SentryReport("UI Behaviors in App Lifecycle", info);
        }

        /// <summary>
        /// Sends the preset action counters from the AnalyticsPresetUIInfo singleton as one Info
        /// event.
        /// </summary>
        private static void SentryReportPresetStatistics()
        {
            var info = new Dictionary<String, object>();
            AnalyticsPresetUIInfo saved = AnalyticsPresetUIInfo.Instance;

            info.Add("change icon", saved.ChangeIcon);
            info.Add("add preset", saved.AddPreset);
            info.Add("delete preset", saved.DeletePreset);
            info.Add("duplicate preset", saved.DuplicatePreset);
            info.Add("export preset", saved.ExportPreset);
            info.Add("import preset", saved.ImportPreset);

            SentryReport("Preset Behaviors in App Lifecycle", info);
        }

        /// <summary>
        /// Builds a Fatal event with crash context: the models of connected devices, bitness tags,
        /// the boot step, the recent UI actions and the time since the last recorded action. Unlike
        /// SentryReportException it does not add tagInfos, so machine tags come only from the
        /// Sentry scope.
        /// </summary>
        private static void SentryReportFatal(Exception ex)
        {
            Dictionary<String, String> info = new Dictionary<String, String>();
            var devices = SelviTecCenter.Center.Devices;
            for (var i = 0; i < devices.Count; i++)
            {
                // Unknown models are skipped but keep their index, so the tags can be device.0 and
                // device.2 with no device.1.
                if (devices[i].Model != SelviTecDeviceModel.Unknown)
                {
                    info.Add($"device.{i}", devices[i].Model.GetShortDeviceTitle());
                }
            }

            var evt = new SentryEvent(ex)
            {
                Message = "Fatal Error",
                Level = SentryLevel.Fatal
            };
            evt.SetTags(info);
            evt.SetTag("application.type", "win32");
            // The bitness tags are written only when they are false, so their absence means a
            // 64-bit process or OS.
            if (!Environment.Is64BitProcess)
            {
                evt.SetTag("64bit.process", "false");
            }
            if (!Environment.Is64BitOperatingSystem)
            {
                evt.SetTag("64bit.os", "false");
            }
            // Set as text, because Sentry tags are strings.
            evt.SetTag("bootStep", $"{bootStep}");

            for (Int32 i = 0; i < uiActions.Count; i++)
            {
                evt.SetTag($"ui.action{i}", uiActions[i]);
            }

            // Seconds, with fraction, since the last SetLastBootStep or LogUIAction call.
            evt.SetTag("crashDuration", $"{DateTime.Now.Subtract(lastActionTime).TotalSeconds}");

            SentrySdk.CaptureEvent(evt);
            // Blocks the calling thread for up to 3 seconds so the event can leave before the
            // process ends. Application_ThreadException reaches this path through ReportFatal.
            SentrySdk.FlushAsync(new TimeSpan(0, 0, 3)).Wait();


            Logger.WriteLine($"Fatal: {ex}");
        }

        /// <summary>
        /// Copies info into event tags, skipping null values and values whose ToString is null or
        /// empty. SentryReport does the same copy but without the empty-string check.
        /// </summary>
        private static void SentryFillTags(SentryEvent evt, Dictionary<String, object> info)
        {
            if (info != null)
            {
                foreach (var key in info.Keys)
                {
                    if (info[key] != null)
                    {
                        var value = info[key].ToString();
                        if (!String.IsNullOrEmpty(value))
                        {
                            evt.SetTag(key, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Error-level event carrying the exception, the shared tagInfos, an application.type tag
        /// and the caller's info. The info entries are applied last, so they replace tagInfos
        /// values that have the same key.
        /// </summary>
        private static void SentryReportException(Exception ex, String message, Dictionary<String, object> info)
        {
            var evt = new SentryEvent(ex)
            {
                Message = message,
                Level = SentryLevel.Error
            };
            evt.SetTags(tagInfos);
            evt.SetTag("application.type", "win32");

            SentryFillTags(evt, info);
            SentrySdk.CaptureEvent(evt);

            Logger.WriteLine($"Exception:{message} \n{ex}");
        }

        /// <summary>
        /// Message-only event at the given level, Info unless stated. Every non-null info value
        /// becomes a tag via ToString. It does not add tagInfos or application.type, and it logs
        /// the level and message locally as well.
        /// </summary>
        private static void SentryReport(String message, Dictionary<String, object> info, SentryLevel level = SentryLevel.Info)
        {
            var evt = new SentryEvent();
            evt.Level = level;
            evt.Message = message;
            if (info != null)
            {
                foreach (var key in info.Keys)
                {
                    if (info[key] != null)
                    {
                        evt.SetTag(key, info[key].ToString());
                    }
                }
            }
            SentrySdk.CaptureEvent(evt);

            Logger.WriteLine($"{level}:{message}");
        }

        /// <summary>
        /// Summarises one device's active preset as tags on an Info event. Each device branch reads
        /// key assignments and effects from Preset.BasePreset when the preset's
        /// UseBaseKeyAssignments or UseBaseEffects flag is set, otherwise from the preset itself.
        /// That is why p is switched separately for the two parts. Brightness comes from the global
        /// Settings, not from the preset. A null device or preset sends nothing.
        /// </summary>
        public static void SentryReportDeviceSettings(SelviTecDevice device, Preset originPreset)
        {
            if (device == null || originPreset == null) return;
            // p starts as the given preset. Only the branch matching the device type reassigns it.
            var p = originPreset;

            var modelName = SelviTecDeviceUtils.GetShortDeviceTitle(device.Model);
            var message = "Device Information";
            var info = new Dictionary<String, Object>();
            // Shared tags first. The branches below add type-specific ones, and each branch uses
            // its own keys, so one device never produces duplicate keys for them.
            info.Add("device-type", device.DeviceType);
            info.Add("device-model", modelName);

            if (device.DeviceType == SelviTecDeviceType.Keyboard)
            {
                // Keyboard layout country code, reported before any preset data.
                info.Add("country-code", device.CountryCode);

                if (originPreset.Keyboard.UseBaseKeyAssignments)
                {
                    p = Preset.BasePreset;
                }
                else
                {
                    p = originPreset;
                }
                info.Add("brightness", Settings.Instance.KeyboardBrightness);
                // Game mode and the four shortcut-blocking flags come from whichever preset the
                // key-assignment flag selected.
                info.Add("game-mode", p.Keyboard.GameMode);
                info.Add("alt-f4-disabled", p.Keyboard.DisableAltF4);
                info.Add("alt-tab-disabled", p.Keyboard.DisableAltTab);
                info.Add("ctrl-esc-disabled", p.Keyboard.DisableCtrlEsc);
                info.Add("shift-tab-disabled", p.Keyboard.DisableShiftTab);
                FillKeyAssignmentInfo(info, p.Keyboard.Assignments, p.Keyboard.Macros);

                if (originPreset.Keyboard.UseBaseEffects)
                {
                    p = Preset.BasePreset;
                }
                else
                {
                    p = originPreset;
                }
                // Counts the visible layers. The loop then adds one tag per visible layer, keyed
                // by type and list index, so two visible layers of the same type stay distinct.
                info.Add("effect-layers", p.Keyboard.Effects.Count(o => o.Visible));
                for (Int32 i = 0; i < p.Keyboard.Effects.Count; i++)
                {
                    var effect = p.Keyboard.Effects[i];
                    if (effect.Visible)
                    {
                        info.Add($"effect.{effect.Type}.{i}", effect.Description);
                    }
                }
            }

            if (device.DeviceType == SelviTecDeviceType.Mouse)
            {
                if (originPreset.Mouse.UseBaseKeyAssignments)
                {
                    p = Preset.BasePreset;
                }
                else
                {
                    p = originPreset;
                }
                info.Add("brightness", Settings.Instance.MouseBrightness);
                // Reports the DPI value of the currently selected stage, taken from the preset
                // chosen for key assignments.
                info.Add("dpi", p.Mouse.DPIs[p.Mouse.DPIStage].ToString());

                // Reported as 1000 / PollingRate using integer division. A zero value is skipped,
                // so the division never runs with a zero divisor. Example: a stored 1 gives 1000
                // and a stored 8 gives 125.
                if (p.Mouse.PollingRate > 0)
                {
                    info.Add("polling-rate", 1000 / p.Mouse.PollingRate);
                }
                FillKeyAssignmentInfo(info, p.Mouse.Assignments, p.Mouse.Macros);

                if (originPreset.Mouse.UseBaseEffects)
                {
                    p = Preset.BasePreset;
                }
                else
                {
                    p = originPreset;
                }
                // Mouse effects follow the same pattern as the keyboard: visible count first, then
                // one tag per visible layer.
                info.Add("effect-layers", p.Mouse.Effects.Count(o => o.Visible));
                for (Int32 i = 0; i < p.Mouse.Effects.Count; i++)
                {
                    var effect = p.Mouse.Effects[i];
                    if (effect.Visible)
                    {
                        info.Add($"effect.{effect.Type}.{i}", effect.Description);
                    }
                }
            }

            if (device.DeviceType == SelviTecDeviceType.Mousepad)
            {
                // The mousepad has no key assignments, so only the effects flag selects the
                // preset.
                info.Add("brightness", Settings.Instance.MousePadBrightness);
                if (originPreset.Mousepad.UseBaseEffects)
                {
                    p = Preset.BasePreset;
                }
                else
                {
                    p = originPreset;
                }
                info.Add("effect-layers", p.Mousepad.Effects.Count(o => o.Visible));
                for (Int32 i = 0; i < p.Mousepad.Effects.Count; i++)
                {
                    var effect = p.Mousepad.Effects[i];
                    if (effect.Visible)
                    {
                        // The mousepad key puts the index before the type, unlike the other device
                        // types, so tag names differ in order between devices.
                        info.Add($"effect.{i}.{effect.Type}", effect.Description);
                    }
                }
            }

            if (device.DeviceType == SelviTecDeviceType.Microphone)
            {
                if (originPreset.Microphone.UseBaseEffects)
                {
                    p = Preset.BasePreset;
                }
                else
                {
                    p = originPreset;
                }
                info.Add("brightness", Settings.Instance.MicrophoneBrightness);
                // Assumes a device of type Microphone is an SelviTecMicrophoneDevice. Otherwise the
                // cast yields null and the property access throws.
                info.Add("muted", (device as SelviTecMicrophoneDevice).MicrophoneMuted);
                info.Add("polar-pattern", (device as SelviTecMicrophoneDevice).PolarPattern);
                // The mute state and polar pattern come from the live device object. The effect
                // layers come from the chosen preset.
                info.Add("effect-layers", p.Microphone.Effects.Count(o => o.Visible));
                for (Int32 i = 0; i < p.Microphone.Effects.Count; i++)
                {
                    var effect = p.Microphone.Effects[i];
                    if (effect.Visible)
                    {
                        info.Add($"effect.{effect.Type}.{i}", effect.Description);
                    }
                }
            }

            // Only one type branch runs, so p here is still the preset passed in. No base-preset
            // switch is applied for DRAM effects, and the effect tags are keyed by type alone.
            if (device.DeviceType == SelviTecDeviceType.DRAM)
            {
                info.Add("brightness", Settings.Instance.DramBrightness);
                for (Int32 i = 0; i < p.Dram.Effects.Count; i++)
                {
                    var effect = p.Dram.Effects[i];
                    if (effect.Visible)
                    {
                        info.Add($"effect.{effect.Type}", effect.Description);
                    }
                }
            }
            if (device.DeviceType == SelviTecDeviceType.Headset)
            {
                if (originPreset.Headset.UseBaseKeyAssignments)
                {
                    p = Preset.BasePreset;
                }
                else
                {
                    p = originPreset;
                }
                // Assumes a device of type Headset is an SelviTecHeadsetDevice. Volume is read
                // from the live device, and the other audio values from the preset chosen for key
                // assignments.
                info.Add("volume", (device as SelviTecHeadsetDevice).SoundVolume);
                info.Add("microphone-volume", p.Headset.MicrophoneVolume);
                info.Add("brightness", Settings.Instance.HeadsetBrightness);
                // DSP mode is reduced to a flag: any non-zero mode counts as surround on.
                info.Add("surround-sound", (uint)p.Headset.DSPMode > 0);
                info.Add("sidetone-enabled", !p.Headset.SidetoneMuted);
                info.Add("gamechat-balance", p.Headset.GameChatBalance);
                info.Add("eq-auto-optimized", p.Headset.EQAutoOptimize);
                FillKeyAssignmentInfo(info, p.Headset.Assignments, p.Headset.Macros);

                if (originPreset.Headset.UseBaseEffects)
                {
                    p = Preset.BasePreset;
                }
                else
                {
                    p = originPreset;
                }
                // Headset effects are read from the preset chosen by UseBaseEffects, which may
                // differ from the one used for the audio values above.
                info.Add("effect-layers", p.Headset.Effects.Count(o => o.Visible));
                for (Int32 i = 0; i < p.Headset.Effects.Count; i++)
                {
                    var effect = p.Headset.Effects[i];
                    if (effect.Visible)
                    {
                        info.Add($"effect.{effect.Type}.{i}", effect.Description);
                    }
                }
            }

            SentryReport(message, info);
        }

        public static void SentryReportDailyInfo()
        {

        }


        #endregion

        #endregion

        #endregion


        #region 【de-/constructors】

        public AnalyticsCenter() { }

        #endregion




        #region 【properties】

        /// <summary>
        /// True only when analytics is enabled, some network interface is up, and the current
        /// internet profile reports full internet access. GAEvent, GAScreenView and EventCreator
        /// check it before building a request. GACreateRequest checks only EnableAnalytics and
        /// leaves the network part to EventCreator. It is evaluated on every read, so each event
        /// queries the network state afresh.
        /// </summary>
        static private Boolean IsSendData => Settings.Instance.EnableAnalytics && System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() && GetIsInternetAccessAvailable();

        public static Dictionary<Guid, String> KeyboardGuids { get => _keyboardGuids; }
        public static Dictionary<Guid, String> MouseGuids { get => _mouseGuids; }
        public static Dictionary<Guid, String> HeadsetGuids { get => _headsetGuids; }
        public static Dictionary<Guid, String> MicrophoneGuids { get => _microphoneGuids; }
        public static Dictionary<Guid, String> MousepadGuids { get => _mousepadGuids; }
        public static Dictionary<Guid, String> LightSyncGuids { get => _lightSyncGuids; }
        public static Dictionary<Guid, String> SettingGuids { get => _settingGuids; }
        /// <summary>
        /// Reflects only the single-request queue, not the pending batch requests.
        /// </summary>
        public static Boolean IsQueueEmpty { get => s_requests.Count == 0; }
        /// <summary>
        /// Set by GASendingProcess around each dequeue-and-post and cleared again afterwards or on
        /// an exception. It stays false while the loop waits.
        /// </summary>
        public static Boolean IsBusy { get; private set; }

        /// <summary>
        /// Creates the request factory on first use and, at the same moment, starts the
        /// long-running GASendingProcess task, so the first read of this property is what begins
        /// background sending. After the task ends, it resets s_GARequestHelper to null, and the
        /// next read creates a new factory and starts a new task.
        /// </summary>
        public static GoogleAnalyticsRequestFactory Instance // Public read-only access.
        {
            get
            {
                if (s_GARequestHelper != null)
                {
                    return s_GARequestHelper; // return exist instance
                }

                lock (s_locker)
                {
                    const String TRACKINGID = "<GA_TRACKING_ID>";

                    s_GARequestHelper = new GoogleAnalyticsRequestFactory(TRACKINGID);

                    Task.Factory.StartNew(() => GASendingProcess(), s_cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    return s_GARequestHelper;
                }
            }
        }

        #endregion


        #region 【fields】

        /// <summary>
        /// Request factory created by Instance. GAStartSendingBatchRequests uses this field
        /// directly rather than Instance, so it depends on Instance having been read first.
        /// EventCreator does that whenever it builds a request.
        /// </summary>
        static private GoogleAnalyticsRequestFactory s_GARequestHelper;

        #endregion


        #region 【struct】

        /// <summary>
        /// Holds machine details copied in by GetSysInfo from GetMachineInfo's results. Every field
        /// is static, so the struct serves only as a grouping. Each field starts empty, and
        /// GASendingProcess waits for id to become non-empty before it posts anything.
        /// </summary>
        internal struct SysInfo
        {
            public static String id = String.Empty;
            public static String screenResolution = String.Empty;
            public static String cpuModel = String.Empty;
            public static String cpuID = String.Empty;
            public static String mbModel = String.Empty;
            public static String mbSerialNumber = String.Empty;
            public static String macAddress = String.Empty;
            public static String dramModel = String.Empty;
            public static String dramSize = String.Empty;
            public static String gpuModel = String.Empty;
            public static String gpuMemSize = String.Empty;
            public static String osBuild = String.Empty;
            public static String systemModel = String.Empty;
            public static String osRegion = String.Empty; // country / region
            public static String osLanguage = String.Empty; // language
            public static String timeZone = String.Empty;
        }

        #endregion




        #region 【private method】

        #region 【common method】

        /// <summary>
        /// Uses the WinRT connection profile. With no profile the null-conditional yields a null
        /// level and the method returns false. Only NetworkConnectivityLevel.InternetAccess counts,
        /// so local-only or constrained access also returns false.
        /// </summary>
        static private Boolean GetIsInternetAccessAvailable()
        {
            var profile = NetworkInformation.GetInternetConnectionProfile();

            var level = profile?.GetNetworkConnectivityLevel();
            if (level.HasValue && level.Value == NetworkConnectivityLevel.InternetAccess)
            {
                return true;
            }

            return false;
        }

        #endregion

        
        #region 【create Events】
        /// <summary>
        /// Turns a keyboard effect into an event action name plus dimension values. Fields start as
        /// NA, with selection as All, and are filled by effect type; an effect type not listed
        /// keeps action NA. Selection lists the keys switched on when selection is allowed.
        /// Single-color effects report their last color stop, while swipe and wave report every
        /// stop.
        /// </summary>
        private static Tuple<String, Dictionary<String, String>> GAKeboardLightingEffect(KeyboardEffect effect)
        {
            StringBuilder sb = new StringBuilder();
            String type = "NA", selectionValue = "All", opacityValue = "NA", colorValue = "NA", speedValue = "NA", angleValue = "NA";
            if (effect.AllowSelection)
            {
                for (Int32 i = 0; i < effect.SelectedLightings.Count; i++)
                {
                    if (effect.SelectedLightings[i].On)
                    {
                        sb.Append(effect.SelectedLightings[i].Key);
                        sb.Append(", ");
                    }
                }
                if (sb.Length > 0)
                {
                    // Drops the trailing ", " added after the last key. Example: keys A and B
                    // build "A, B, ", which becomes "A, B". If no key is on, Selection stays All.
                    selectionValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                }
            }
            // Opacity is reported as stored. The value variable is then reused for the speed
            // score.
            Int32 value = effect.Opacity;
            opacityValue = value.ToString();
            switch (effect.Type)
            {
                case KeyboardEffectType.LoopedBreathing:
                    type = "KeyboardBreathingEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        // Each pass overwrites colorValue, so only the last stop's color remains,
                        // written as #RRGGBB hex. Example: R 255, G 128, B 0 gives #FF8000.
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    // Maps Speed from the range MinInterval..MaxInterval onto a 0 to 100 score,
                    // with the shortest interval scoring highest. The Single cast makes the
                    // division fractional. Example: Min 10, Max 110, Speed 35 gives 1 - 25/100 =
                    // 0.75, reported as 75. The same formula is used for every effect type below
                    // that reports speed.
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case KeyboardEffectType.LoopedConfetti:
                    type = "KeyboardConfettiEffect";
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case KeyboardEffectType.LoopedSwipe:
                    type = "KeyboardSwipeEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        sb.Append($"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}");
                        sb.Append(", ");
                    }
                    // Multi-color effects join every stop as "#RRGGBB, #RRGGBB" and then drop the
                    // trailing separator. The builder is cleared so later code starts empty.
                    colorValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    // Direction becomes degrees: Right 0, Up 90, Left 180, Down 270. Any leaves
                    // the angle as NA.
                    switch ((effect as KeyboardSwipeEffect).Direction)
                    {
                        case EffectDirection.Any:
                            break;
                        case EffectDirection.Up:
                            angleValue = "90";
                            break;
                        case EffectDirection.Down:
                            angleValue = "270";
                            break;
                        case EffectDirection.Left:
                            angleValue = "180";
                            break;
                        case EffectDirection.Right:
                            angleValue = "0";
                            break;
                    }
                    break;
                case KeyboardEffectType.LoopedSolid:
                    type = "KeyboardSolidEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    break;
                case KeyboardEffectType.LoopedTwilight:
                    type = "KeyboardTwilightEffect";
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case KeyboardEffectType.LoopedWave:
                    type = "KeyboardWaveEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        sb.Append($"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}");
                        sb.Append(", ");
                    }
                    colorValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    // Reports the gradient angle shifted by 180 degrees, keeping the result in 0
                    // to 360. Example: 45 becomes 225, and 270 becomes 90.
                    Double angle = (effect as KeyboardWaveEffect).Color.Angle;
                    if (angle < 180)
                        angle += 180;
                    else
                        angle -= 180;
                    angleValue = angle.ToString();
                    break;
                case KeyboardEffectType.LoopedSun:
                    type = "KeyboardSunEffect";
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case KeyboardEffectType.TriggeredBlaze:
                    type = "KeyboardFlameEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case KeyboardEffectType.TriggeredExplosion:
                    type = "KeyboardExplosionEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case KeyboardEffectType.TriggeredFade:
                    type = "KeyboardFadeEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                default:
                    break;
            }
            return Tuple.Create(type, new Dictionary<String, String>()
            {
                { "Selection", selectionValue },
                { "Opacity", opacityValue },
                { "Color", colorValue },
                { "Speed", speedValue },
                { "Angle", angleValue }
            });
        }
        /// <summary>
        /// Turns a keyboard key assignment into an action name plus Assignee, Assignment, Color and
        /// Play mode values. A macro assignment with no macro returns an empty action name, which
        /// makes GAUpdateKeyAssignment log and return false. Types not listed keep action NA; since
        /// NA is not empty, they are still recorded.
        /// </summary>
        private static Tuple<String, Dictionary<String, String>> GAKeboardKeyAssignment(KeyAssignment keyAssignment, Macro macro)
        {
            String type = "NA", assigneeValue = "NA", liveValue = "NA", col = "NA",mode = "NA";
            assigneeValue = keyAssignment.Key.ToString();
            switch (keyAssignment.AssignmentType)
            {
                case AssignmentType.KeyboardFunction:
                    type = "KeyboardKeyboardFuncAssignment";
                    liveValue = keyAssignment.KeyboardFunction.ToString();
                    break;
                case AssignmentType.MouseFunction:
                    type = "KeyboardMouseFuncAssignment";
                    liveValue = keyAssignment.MouseFunction.ToString();
                    break;
                case AssignmentType.Multimedia:
                    type = "KeyboardMultimediaAssignment";
                    liveValue = keyAssignment.Multimedia.ToString();
                    break;
                case AssignmentType.Macro:
                    if (macro == null)
                        return Tuple.Create(String.Empty, new Dictionary<String, String>());
                    type = "KeyboardMacroAssignment";
                    StringBuilder sb = new StringBuilder();
                    // Assignment becomes the comma-separated Sibling values of the macro items. A
                    // macro with no items leaves NA.
                    foreach (MacroItem item in macro?.Items)
                    {
                        sb.Append(item.Sibling);
                        sb.Append(", ");
                    }
                    if (sb.Length > 0)
                    {
                        liveValue = sb.Remove(sb.Length - 2, 2).ToString();
                    }
                    // The play mode is reported so that a later change to it updates the same
                    // batch entry.
                    mode = macro.PlayMode.ToString(); // setting can be changed
                    break;
                case AssignmentType.FunctionLock:
                    type = "KeyboardFuncLockAssignment";
                    // Function lock reports its color as #RRGGBB instead of an assignment value.
                    col = $"#{keyAssignment.FunctionLockColor.R:X2}{keyAssignment.FunctionLockColor.G:X2}{keyAssignment.FunctionLockColor.B:X2}";
                    break;
                case AssignmentType.FNKey:
                    type = "KeyboardFNKeyAssignment";
                    break;
                case AssignmentType.WindowsShortcut:
                    type = "KeyboardWinShortcutAssignment";
                    liveValue = keyAssignment.WindowsShortcut.ToString();
                    break;
                case AssignmentType.Disabled:
                    type = "KeyboardDisableAssignment";
                    break;
                default:
                    break;
            }
            return Tuple.Create(type, new Dictionary<String, String>()
            {
                { "Assignee", assigneeValue },
                { "Assignment", liveValue },
                { "Color", col },
                { "Play mode", mode }
            });
        }
        /// <summary>
        /// Mouse version of the lighting mapping, with the same selection, opacity and speed
        /// handling. Cycle and wave list every color stop, while the others keep the last one.
        /// Angle is never filled and stays NA.
        /// </summary>
        private static Tuple<String, Dictionary<String, String>> GAMouseLightingEffect(MouseEffect effect)
        {
            StringBuilder sb = new StringBuilder();
            String type = "NA", selectionValue = "All", opacityValue = "NA", colorValue = "NA", speedValue = "NA", angleValue = "NA";
            if (effect.AllowSelection)
            {
                for (Int32 i = 0; i < effect.SelectedLightings.Count; i++)
                {
                    if (effect.SelectedLightings[i].On)
                    {
                        sb.Append(effect.SelectedLightings[i].Key);
                        sb.Append(", ");
                    }
                }
                if (sb.Length > 0)
                {
                    selectionValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                }
            }
            Int32 value = effect.Opacity;
            opacityValue = value.ToString();
            switch (effect.Type)
            {
                case MouseEffectType.LoopedBreathing:
                    type = "MouseBreathingEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case MouseEffectType.LoopedCycle:
                    type = "MouseCycleEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        sb.Append($"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}");
                        sb.Append(", ");
                    }
                    colorValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case MouseEffectType.LoopedSolid:
                    type = "MouseSolidEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    break;
                case MouseEffectType.LoopedWave:
                    type = "MouseWaveEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        sb.Append($"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}");
                        sb.Append(", ");
                    }
                    colorValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case MouseEffectType.TriggeredFade:
                    type = "MouseFadeEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                default:
                    break;
            }
            return Tuple.Create(type, new Dictionary<String, String>()
            {
                { "Selection", selectionValue },
                { "Opacity", opacityValue },
                { "Color", colorValue },
                { "Speed", speedValue },
                { "Angle", angleValue }
            });
        }
        /// <summary>
        /// Mouse version of the assignment mapping. It has no function-lock or FN case, so those
        /// types fall to default and keep action NA. GAUpdateKeyAssignment still records them,
        /// because NA is not empty.
        /// </summary>
        private static Tuple<String, Dictionary<String, String>> GAMouseButtonAssignment(KeyAssignment keyAssignment, Macro macro)
        {
            String type = "NA", assigneeValue = "NA", liveValue = "NA", col = "NA", mode = "NA";
            assigneeValue = keyAssignment.Key.ToString();
            switch (keyAssignment.AssignmentType)
            {
                case AssignmentType.KeyboardFunction:
                    type = "MouseKeyboardFuncAssignment";
                    liveValue = keyAssignment.KeyboardFunction.ToString();
                    break;
                case AssignmentType.MouseFunction:
                    type = "MouseMouseFuncAssignment";
                    liveValue = keyAssignment.MouseFunction.ToString();
                    break;
                case AssignmentType.Multimedia:
                    type = "MouseMultimediaAssignment";
                    liveValue = keyAssignment.Multimedia.ToString();
                    break;
                case AssignmentType.Macro:
                    if (macro == null)
                        return Tuple.Create(String.Empty, new Dictionary<String, String>());
                    type = "MouseMacroAssignment";
                    StringBuilder sb = new StringBuilder();
                    foreach (MacroItem item in macro.Items)
                    {
                        sb.Append(item.Sibling);
                        sb.Append(", ");
                    }
                    if (sb.Length > 0)
                    {
                        liveValue = sb.Remove(sb.Length - 2, 2).ToString();
                    }
                    mode = macro.PlayMode.ToString(); // setting can be changed
                    break;
                case AssignmentType.WindowsShortcut:
                    type = "MouseWinShortcutAssignment";
                    liveValue = keyAssignment.WindowsShortcut.ToString();
                    break;
                case AssignmentType.Disabled:
                    type = "MouseDisableAssignment";
                    break;
                default:
                    break;
            }
            return Tuple.Create(type, new Dictionary<String, String>()
            {
                { "Assignee", assigneeValue },
                { "Assignment", liveValue },
                { "Color", col },
                { "Play mode", mode }
            });
        }
        /// <summary>
        /// Microphone version. It reports Delay instead of Angle, and only the blink effect fills
        /// it.
        /// </summary>
        private static Tuple<String, Dictionary<String, String>> GAMicLightingEffect(MicrophoneEffect effect)
        {
            StringBuilder sb = new StringBuilder();
            String type = "NA", selectionValue = "All", opacityValue = "NA", colorValue = "NA", speedValue = "NA", delayValue = "NA";
            if (effect.AllowSelection)
            {
                for (Int32 i = 0; i < effect.SelectedLightings.Count; i++)
                {
                    if (effect.SelectedLightings[i].On)
                    {
                        sb.Append(effect.SelectedLightings[i].Key);
                        sb.Append(", ");
                    }
                }
                if (sb.Length > 0)
                {
                    selectionValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                }
            }
            Int32 value = effect.Opacity;
            opacityValue = value.ToString();
            switch (effect.Type)
            {
                case MicrophoneEffectType.LoopedSolid:
                    type = "MICSolidEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    break;
                case MicrophoneEffectType.LoopedBlink:
                    type = "MICBlinkEffect";
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    // Assumes an effect of type LoopedBlink is a MicrophoneBlinkEffect.
                    Int32 d = (effect as MicrophoneBlinkEffect).Delay;
                    // Delay becomes 100 - (d - 100) / 39, rounded half up by adding 0.5 before
                    // truncation. Example: d = 100 gives 100, and d = 1000 gives 100 - 23.08 + 0.5
                    // = 77.42, reported as 77.
                    value = (Int32)(100 - ((d - 100) / 39.0) + 0.5);
                    delayValue = value.ToString();
                    break;
                case MicrophoneEffectType.LoopedCycle:
                    type = "MICCycleEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        sb.Append($"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}");
                        sb.Append(", ");
                    }
                    colorValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case MicrophoneEffectType.LoopedWave:
                    type = "MICWaveEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        sb.Append($"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}");
                        sb.Append(", ");
                    }
                    colorValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case MicrophoneEffectType.LoopedLightning:
                    type = "MICLightningEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                default:
                    break;
            }
            return Tuple.Create(type, new Dictionary<String, String>()
            {
                { "Selection", selectionValue },
                { "Opacity", opacityValue },
                { "Color", colorValue },
                { "Speed", speedValue },
                { "Delay", delayValue }
            });

        }
        /// <summary>
        /// Mousepad version. It reports only Selection, Opacity, Color and Speed, so its events
        /// carry no Angle dimension.
        /// </summary>
        private static Tuple<String, Dictionary<String, String>> GAMousepadLightingEffect(MousePadEffect effect)
        {
            StringBuilder sb = new StringBuilder();
            String type = "NA", selectionValue = "All", opacityValue = "NA", colorValue = "NA", speedValue = "NA";
            if (effect.AllowSelection)
            {
                for (Int32 i = 0; i < effect.SelectedLightings.Count; i++)
                {
                    if (effect.SelectedLightings[i].On)
                    {
                        sb.Append(effect.SelectedLightings[i].Key);
                        sb.Append(", ");
                    }
                }
                if (sb.Length > 0)
                {
                    selectionValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                }
            }
            Int32 value = effect.Opacity;
            opacityValue = value.ToString();
            switch (effect.Type)
            {
                case MousePadEffectType.LoopedBreathing:
                    type = "MousepadBreathingEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case MousePadEffectType.LoopedCycle:
                    type = "MousepadCycleEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        sb.Append($"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}");
                        sb.Append(", ");
                    }
                    colorValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case MousePadEffectType.LoopedSolid:
                    type = "MousepadSolidEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    break;
                case MousePadEffectType.LoopedWave:
                    type = "MousepadWaveEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        sb.Append($"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}");
                        sb.Append(", ");
                    }
                    colorValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                default:
                    break;
            }
            return Tuple.Create(type, new Dictionary<String, String>()
            {
                { "Selection", selectionValue },
                { "Opacity", opacityValue },
                { "Color", colorValue },
                { "Speed", speedValue }
            });
        }
        /// <summary>
        /// Composite (LightSync) version. It has no key-selection step, so Selection is always All
        /// and Angle is never filled.
        /// </summary>
        private static Tuple<String, Dictionary<String, String>> GALightSyncLightingEffect(CompositeEffect effect)
        {
            StringBuilder sb = new StringBuilder();
            String type = "NA", selectionValue = "All", opacityValue = "NA", colorValue = "NA", speedValue = "NA", angleValue = "NA";
            Int32 value = effect.Opacity;
            opacityValue = value.ToString();
            switch (effect.Type)
            {
                case CompositeEffectType.LoopedBreathing:
                    type = "LightSyncBreathingEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case CompositeEffectType.LoopedConfetti:
                    type = "LightSyncConfettiEffect";
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case CompositeEffectType.LoopedSolid:
                    type = "LightSyncSolidEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        colorValue = $"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}";
                    }
                    break;
                case CompositeEffectType.LoopedTwilight:
                    type = "LightSyncTwilightEffect";
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case CompositeEffectType.LoopedSun:
                    type = "LightSyncSunEffect";
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                case CompositeEffectType.LoopedCycle:
                    type = "LightSyncCycleEffect";
                    foreach (ColorStop color in effect.Color.Colors)
                    {
                        sb.Append($"#{color.Color.R:X2}{color.Color.G:X2}{color.Color.B:X2}");
                        sb.Append(", ");
                    }
                    colorValue = sb.Remove(sb.Length - 2, 2).ToString();
                    sb = sb.Clear();
                    value = (Int32)((1.0 - ((Single)(effect.Speed - effect.MinInterval) / (effect.MaxInterval - effect.MinInterval))) * 100);
                    speedValue = value.ToString();
                    break;
                default:
                    break;
            }
            return Tuple.Create(type, new Dictionary<String, String>()
            {
                { "Selection", selectionValue },
                { "Opacity", opacityValue },
                { "Color", colorValue },
                { "Speed", speedValue },
                { "Angle", angleValue }
            });
        }
        #endregion

        #region 【common method 2】

        /// <summary>
        /// Records a batch GUID under its category name. Categories other than the seven listed are
        /// not tracked, so RemoveRequests cannot drop them as a group. Dictionary.Add raises
        /// ArgumentException if the GUID is already tracked in that category.
        /// </summary>
        private static void AddRequestGuid(String eventCategory, String eventAction, Guid guid)
        {
            switch (eventCategory)
            {
                case "Mouse":
                    _mouseGuids.Add(guid, eventAction); break;
                case "Keyboard":
                    _keyboardGuids.Add(guid, eventAction); break;
                case "Microphone":
                    _microphoneGuids.Add(guid, eventAction); break;
                case "Headset":
                    _headsetGuids.Add(guid, eventAction); break;
                case "Mousepad":
                    _mousepadGuids.Add(guid, eventAction); break;
                case "LightSync":
                    _lightSyncGuids.Add(guid, eventAction); break;
                case "Settings":
                    _settingGuids.Add(guid, eventAction); break;
            }
        }

        /// <summary>
        /// Builds, but does not queue, an event request. It carries the common parameters
        /// (application name, id, version, screen resolution, IP anonymisation and a UTC timestamp
        /// dimension) plus category, action, label and optional custom values. Custom keys are
        /// names looked up in customDimMap or customMecMap, unlike GAEvent, which takes indexes.
        /// Returns null when IsSendData is false; GACreateRequest stores that null, and
        /// GAStartSendingBatchRequests skips it.
        /// </summary>
        private static IGoogleAnalyticsRequest EventCreator<T>(String eventCategory, String eventAction, String eventLabel, Dictionary<String, T> custom = null)
        {
            if (!IsSendData)
            {
                Logger.WriteLine($"GAEvent: Forbidden data sending or network is unavailable.");
                return null;
            }
            // event
            IGoogleAnalyticsRequest request = Instance.CreateRequest("event");
            // create an example, custom dimension has been define in google analytics
            // common
            request.Parameters.Add(new ApplicationName("NGENUITY 2.0"));
            // The application id is a fixed "NA" and the version comes from
            // Common.Utils.AppVersion, with "Unknown" when it is missing.
            request.Parameters.Add(new ApplicationId("NA"));
            if (Common.Utils.AppVersion != null)
            {
                request.Parameters.Add(new ApplicationVersion(Common.Utils.AppVersion.ToString()));
            }
            else
            {
                request.Parameters.Add(new ApplicationVersion("Unknown"));
            }
            request.Parameters.Add(new ScreenResolution(SysInfo.screenResolution));
            // Asks Google Analytics to anonymise the sender IP on each hit.
            request.Parameters.Add(new AnonymizeIp(true));
            // Formatted with the en-US culture so the timestamp text has the same layout whatever
            // the user's locale.
            String datetime = DateTime.UtcNow.ToString(CultureInfo.CreateSpecificCulture("en-US"));
            request.Parameters.Add(new CustomDimension(datetime, customDimMap["Datetime"]));
            // content
            request.Parameters.Add(new EventCategory(eventCategory));
            request.Parameters.Add(new EventAction(eventAction));
            request.Parameters.Add(new EventLabel(eventLabel));
            // extra info
            if (custom != null)
            {
                // T is checked at run time against the dictionary's exact type. String values
                // become custom dimensions and Decimal values become custom metrics; any other T
                // adds nothing.
                if (custom.GetType() == typeof(Dictionary<String, String>))
                {
                    foreach (var kv in custom)
                    {
                        if (kv.Value != null)
                        {
                            // Values are converted to text, and each name is turned into its index
                            // through customDimMap.
                            request.Parameters.Add(new CustomDimension(Convert.ToString(kv.Value), customDimMap[kv.Key]));
                        }
                        else
                        {
                            request.Parameters.Add(new CustomDimension("Unknown", customDimMap[kv.Key]));
                        }

                    }
                }
                else if (custom.GetType() == typeof(Dictionary<String, Decimal>))
                {
                    foreach (var kv in custom)
                    {
                        if (kv.Value != null)
                        {
                            request.Parameters.Add(new CustomMetric(Convert.ToDecimal(kv.Value), customMecMap[kv.Key]));
                        }
                        else
                        {
                            request.Parameters.Add(new CustomDimension("Unknown", customDimMap[kv.Key]));
                        }

                    }
                }
            }
            return request;
        }

        /// <summary>
        /// Removes the GUID from all seven category maps. Remove on a missing key does nothing, so
        /// the caller need not know the category.
        /// </summary>
        private static void RemoveRequestGuid(Guid guid)
        {
            _keyboardGuids.Remove(guid);
            _mouseGuids.Remove(guid);
            _headsetGuids.Remove(guid);
            _microphoneGuids.Remove(guid);
            _mousepadGuids.Remove(guid);
            _lightSyncGuids.Remove(guid);
            _settingGuids.Remove(guid);
        }

        /// <summary>
        /// Discards one pending batch request together with its category record. A GUID that is not
        /// present is ignored.
        /// </summary>
        public static void GARemoveRequest(Guid guid)
        {
            if (s_batchRequests.ContainsKey(guid))
            {
                s_batchRequests.Remove(guid);
            }
            RemoveRequestGuid(guid);
        }

        /// <summary>
        /// Drops every pending batch request of one category. The category map is copied before it
        /// is cleared, so its keys can still be walked afterwards. An unknown category leaves dict
        /// empty and removes nothing.
        /// </summary>
        public static void RemoveRequests(String eventCategory)
        {
            Dictionary<Guid, String> dict = new Dictionary<Guid, String>();
            switch (eventCategory)
            {
                case "Keyboard":
                    dict = new Dictionary<Guid, String>(_keyboardGuids);
                    _keyboardGuids.Clear();
                    break;
                case "Mouse":
                    dict = new Dictionary<Guid, String>(_mouseGuids);
                    _mouseGuids.Clear();
                    break;
                case "Headset":
                    dict = new Dictionary<Guid, String>(_headsetGuids);
                    _headsetGuids.Clear();
                    break;
                case "Microphone":
                    dict = new Dictionary<Guid, String>(_microphoneGuids);
                    _microphoneGuids.Clear();
                    break;
                case "Mousepad":
                    dict = new Dictionary<Guid, String>(_mousepadGuids);
                    _mousepadGuids.Clear();
                    break;
                case "LightSync":
                    dict = new Dictionary<Guid, String>(_lightSyncGuids);
                    _lightSyncGuids.Clear();
                    break;
                case "Settings":
                    dict = new Dictionary<Guid, String>(_settingGuids);
                    _settingGuids.Clear();
                    break;
            }

            foreach(var guid in dict.Keys)
            {
                if (s_batchRequests.ContainsKey(guid))
                {
                    s_batchRequests.Remove(guid);
                }
            }
        }

        /// <summary>
        /// Returns an empty string for a missing or null entry, so every SysInfo field ends up
        /// non-null.
        /// </summary>
        private static String getValueForInfo(Dictionary<String, String> info, String key)
        {
            if (info.ContainsKey(key) && info[key] != null)
                return info[key];
            return String.Empty;
        }

        /// <summary>
        /// Copies machine info into SysInfo using the key names GetMachineInfo writes.
        /// GetMachineInfo removes empty entries, and this maps them back to empty strings. Setting
        /// id here is what lets GASendingProcess end its start-up wait.
        /// </summary>
        public static void GetSysInfo(Dictionary<String, String> info)
        {
            SysInfo.id = getValueForInfo(info, "id");
            SysInfo.screenResolution = getValueForInfo(info, "screenResolution");
            SysInfo.cpuModel = getValueForInfo(info, "cpu");
            SysInfo.cpuID = getValueForInfo(info, "cpuID");
            SysInfo.mbModel = getValueForInfo(info, "motherboard");
            SysInfo.mbSerialNumber = getValueForInfo(info, "mbSerialNumber");
            SysInfo.macAddress = getValueForInfo(info, "macAddress");
            SysInfo.dramModel = getValueForInfo(info, "dramModel");
            SysInfo.dramSize = getValueForInfo(info, "memorySize(GB)");
            SysInfo.gpuModel = getValueForInfo(info, "gpuName");
            SysInfo.gpuMemSize = getValueForInfo(info, "gpuMemorySize");
            SysInfo.osBuild = getValueForInfo(info, "osBuild");
            SysInfo.systemModel = getValueForInfo(info, "systemModel");
            SysInfo.osRegion = getValueForInfo(info, "os.region");
            SysInfo.osLanguage = getValueForInfo(info, "os.language");
            SysInfo.timeZone = getValueForInfo(info, "timezone");
        }
        #endregion

        #region 【GoogleAnalytics event】

        /// <summary>
        /// Single request
        /// </summary>
        /// <typeparam name="T">vlaue type T</typeparam>
        /// <param name="eventCategory">event category</param>
        /// <param name="eventAction">event action</param>
        /// <param name="eventLabel">event label</param>
        /// <param name="custom">key is byte value type range from 1(byte, 1) to 200(byte, 200) in GA, Dictionary</param>
        public static void GAEvent<T>(String eventCategory, String eventAction, String eventLabel, Dictionary<Byte, T> custom = null)
        {
            if (!IsSendData)
            {
                Logger.WriteLine($"GAEvent: Forbidden data sending or network is unavailable.");
                return;
            }
            // event
            IGoogleAnalyticsRequest request = Instance.CreateRequest("event");
            // create an example, custom dimension has been define in google analytics
            // common
            request.Parameters.Add(new ApplicationName("NGENUITY 2.0"));
            request.Parameters.Add(new ApplicationId("NA"));
            if (Common.Utils.AppVersion != null)
            {
                request.Parameters.Add(new ApplicationVersion(Common.Utils.AppVersion.ToString()));
            }
            else
            {
                request.Parameters.Add(new ApplicationVersion("Unknown"));
            }
            request.Parameters.Add(new ScreenResolution(SysInfo.screenResolution));
            request.Parameters.Add(new AnonymizeIp(true));
            String datetime = DateTime.UtcNow.ToString(CultureInfo.CreateSpecificCulture("en-US"));
            request.Parameters.Add(new CustomDimension(datetime, customDimMap["Datetime"]));
            // content
            request.Parameters.Add(new EventCategory(eventCategory));
            request.Parameters.Add(new EventAction(eventAction));
            request.Parameters.Add(new EventLabel(eventLabel));
            // extra info
            if (custom != null)
            {
                // Keys are raw custom dimension indexes, not names. A Dictionary<Byte, String>
                // becomes dimensions, with null values sent as "Unknown", and a Dictionary<Byte,
                // Decimal> becomes metrics.
                if (custom.GetType() == typeof(Dictionary<Byte, String>))
                {
                    foreach (var kv in custom)
                    {
                        if (kv.Value != null)
                        {
                            request.Parameters.Add(new CustomDimension(Convert.ToString(kv.Value), kv.Key));
                        }
                        else
                        {
                            request.Parameters.Add(new CustomDimension("Unknown", kv.Key));
                        }

                    }
                }
                else if (custom.GetType() == typeof(Dictionary<Byte, Decimal>))
                {
                    foreach (var kv in custom)
                    {
                        if (kv.Value != null)
                        {
                            request.Parameters.Add(new CustomMetric(Convert.ToDecimal(kv.Value), kv.Key));
                        }
                        else
                        {
                            request.Parameters.Add(new CustomDimension("Unknown", kv.Key));
                        }

                    }
                }
            }
            // enqueue, then send, send as soon as possible depends on process time.
            lock (s_requests) { s_requests.Enqueue(request); }
        }

        /// <summary>
        /// Queues a screenview hit for the background sender, with optional custom dimensions keyed
        /// by index. GASendingProcess adds the client id when it posts it.
        /// </summary>
        public static void GAScreenView(String screenName, Dictionary<Byte, String> customDim = null)
        {
            if (!IsSendData)
            {
                Logger.WriteLine($"GAScreenView: Forbidden data sending or network is unavailable.");
                return;
            }
            IGoogleAnalyticsRequest request = Instance.CreateRequest("screenview");
            // create an example, custom dimension has been define in google analytics
            // common
            request.Parameters.Add(new ApplicationName("NGENUITY 2.0"));
            request.Parameters.Add(new ApplicationId("NA"));
            request.Parameters.Add(new ApplicationVersion(Common.Utils.AppVersion.ToString()));
            request.Parameters.Add(new ScreenResolution(SysInfo.screenResolution));
            request.Parameters.Add(new AnonymizeIp(true));
            String datetime = DateTime.UtcNow.ToString(CultureInfo.CreateSpecificCulture("en-US"));
            request.Parameters.Add(new CustomDimension(datetime, customDimMap["Datetime"]));
            // content
            request.Parameters.Add(new ScreenName(screenName));
            // extra info
            if (customDim != null)
            {
                foreach (var kv in customDim)
                {
                    request.Parameters.Add(new CustomDimension(kv.Value, kv.Key));
                }
            }
            // enqueue, then send, send as soon as possible depends on process time.
            lock (s_requests) { s_requests.Enqueue(request); }
        }

        /// <summary>
        /// create a request and add it to a list, waiting send as a batch request in the end.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="eventCategory"></param>
        /// <param name="eventAction"></param>
        /// <param name="eventLabel"></param>
        /// <param name="custom"></param>
        /// <returns></returns>
        public static Boolean GACreateRequest<T>(String eventCategory, String eventAction, String eventLabel, Dictionary<String, T> custom = null)
        {
            if (!Settings.Instance.EnableAnalytics)
            {
                return false;
            }
            // A fresh GUID is never returned, so the caller cannot later modify or remove this
            // entry by GUID. Only RemoveRequests on its category can drop it.
            Guid guid = Guid.NewGuid();
            try
            {
                // Any exception is swallowed and the method still returns true. Examples are an
                // unknown custom key in EventCreator or a duplicate GUID.
                s_batchRequests.Add(guid, EventCreator(eventCategory, eventAction, eventLabel, custom));
                AddRequestGuid(eventCategory, eventAction, guid);
            }
            catch (Exception)
            { }
            return true;
        }

        /// <summary>
        /// create a request and add it to a list, waiting send as a batch request in the end.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="guid"></param>
        /// <param name="eventCategory"></param>
        /// <param name="eventAction"></param>
        /// <param name="eventLabel"></param>
        /// <param name="custom"></param>
        /// <returns></returns>
        public static Boolean GACreateRequest<T>(Guid guid, String eventCategory, String eventAction, String eventLabel, Dictionary<String, T> custom = null)
        {
            if (!Settings.Instance.EnableAnalytics)
            {
                return false;
            }
            // An empty GUID is refused; otherwise every such item would map to the same batch
            // entry.
            if (guid == Guid.Empty)
            {
                return false;
            }
            try
            {
                // If guid is already stored, Add raises, the catch hides it, and the first request
                // stays unchanged. GAUpdateLightingEffect and the other update helpers check for
                // the key and call GAModifyRequest instead.
                s_batchRequests.Add(guid, EventCreator(eventCategory, eventAction, eventLabel, custom));
                AddRequestGuid(eventCategory, eventAction, guid);
            }
            catch (Exception)
            { }
            return true;
        }

        /// <summary>
        /// Edits a stored batch request in place. Each non-empty category, action or label replaces
        /// the existing parameter of that kind, with an empty string meaning "leave unchanged". A
        /// custom dictionary removes every custom dimension except the timestamp and then adds the
        /// new values. The indexer raises KeyNotFoundException for a GUID not in s_batchRequests,
        /// and a stored null request returns false.
        /// </summary>
        public static Boolean GAModifyRequest<T>(Guid guid, String eventCategory = "", String eventAction = "", String eventLabel = "", Dictionary<String, T> custom = null)
        {
            if (!Settings.Instance.EnableAnalytics)
            {
                return false;
            }
            var request = s_batchRequests[guid];
            if (request == null) return false;

            // Works from a copy of the parameter list, so removing from request.Parameters does
            // not disturb the loops over the copy.
            var parameters = new List<Parameter>(request.Parameters);
            if (eventCategory != String.Empty)
            {
                foreach (var p in parameters.OfType<EventCategory>())
                {
                    request.Parameters.Remove(p);
                }
                if (!request.Parameters.Contains(new EventCategory(eventCategory)))
                    request.Parameters.Add(new EventCategory(eventCategory));
            }
            if (eventAction != String.Empty)
            {
                foreach (var p in parameters.OfType<EventAction>())
                {
                    request.Parameters.Remove(p);
                }
                if (!request.Parameters.Contains(new EventAction(eventAction)))
                    request.Parameters.Add(new EventAction(eventAction));
            }
            if (eventLabel != String.Empty)
            {
                foreach (var p in parameters.OfType<EventLabel>())
                {
                    request.Parameters.Remove(p);
                }
                if (!request.Parameters.Contains(new EventLabel(eventLabel)))
                    request.Parameters.Add(new EventLabel(eventLabel));
            }
            if (custom != null)
            {
                // remove custom dimension
                Byte dateKey = customDimMap["Datetime"];
                // Only custom dimensions are removed here; custom metrics already on the request
                // stay. The Datetime dimension is kept so the request keeps its creation time.
                foreach (var d in parameters.OfType<CustomDimension>())
                {
                    if (d.DimensionIndex != dateKey)
                    {
                        request.Parameters.Remove(d);
                    }
                }
                // add custom dimension
                if (custom.GetType() == typeof(Dictionary<String, String>))
                {
                    foreach (var kv in custom)
                    {
                        request.Parameters.Add(new CustomDimension(Convert.ToString(kv.Value), customDimMap[kv.Key]));
                    }
                }
                else if (custom.GetType() == typeof(Dictionary<String, Decimal>))
                {
                    foreach (var kv in custom)
                    {
                        request.Parameters.Add(new CustomMetric(Convert.ToDecimal(kv.Value), customMecMap[kv.Key]));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Maps an effect, by its runtime type, to a category and action. It then creates or
        /// updates the batch entry keyed by the effect's ID, so each effect is reported once with
        /// its latest settings. An effect of a class not listed returns false. A listed class with
        /// an unmatched effect type still records action NA.
        /// </summary>
        public static Boolean GAUpdateLightingEffect(EffectItemBase effect)
        {
            String category = "NA";
            Tuple<String, Dictionary<String, String>> action_info = new Tuple<String, Dictionary<String, String>>(String.Empty, new Dictionary<String, String>());
            if (effect is KeyboardEffect)
            {
                category = "Keyboard";
                action_info = GAKeboardLightingEffect(effect as KeyboardEffect);
            }
            else if (effect is MouseEffect)
            {
                category = "Mouse";
                action_info = GAMouseLightingEffect(effect as MouseEffect);
            }
            else if (effect is MousePadEffect)
            {
                category = "Mousepad";
                action_info = GAMousepadLightingEffect(effect as MousePadEffect);
            }
            else if (effect is MicrophoneEffect)
            {
                category = "Microphone";
                action_info = GAMicLightingEffect(effect as MicrophoneEffect);
            }
            else if (effect is CompositeEffect)
            {
                category = "LightSync";
                action_info = GALightSyncLightingEffect(effect as CompositeEffect);
            }
            if (action_info.Item1 == String.Empty)
            {
                Logger.WriteLine("GAUpdateLightingEffect: cannot parse type of effect");
                return false;
            }
            if (!s_batchRequests.Keys.Contains(effect.ID))
            {
                return GACreateRequest(effect.ID, category, action_info.Item1, "NA", action_info.Item2);
            }
            else return GAModifyRequest(effect.ID, category, action_info.Item1, "NA", action_info.Item2);
        }

        /// <summary>
        /// Only keyboard and mouse assignments are mapped; every other device type leaves the
        /// action empty and returns false. Entries are keyed by the assignment's ID, so re-editing
        /// one key updates its entry.
        /// </summary>
        public static Boolean GAUpdateKeyAssignment(SelviTecDeviceType type, KeyAssignment keyAssignment, Macro macro = null)
        {
            String category = "NA";
            // action_info -> (type, other info)
            Tuple<String, Dictionary<String, String>> action_info = new Tuple<String, Dictionary<String, String>>(String.Empty, new Dictionary<String, String>());
            switch (type)
            {
                case SelviTecDeviceType.Unknown:
                    break;
                case SelviTecDeviceType.Keyboard:
                    category = "Keyboard";
                    action_info = GAKeboardKeyAssignment(keyAssignment, macro);
                    break;
                case SelviTecDeviceType.Mouse:
                    category = "Mouse";
                    action_info = GAMouseButtonAssignment(keyAssignment, macro);
                    break;
                case SelviTecDeviceType.Microphone:
                    break;
                case SelviTecDeviceType.Mousepad:
                    break;
                case SelviTecDeviceType.Headset:
                    break;
                case SelviTecDeviceType.DRAM:
                    break;
                case SelviTecDeviceType.Composite:
                    break;
                default:
                    break;
            }
            if (action_info.Item1 == String.Empty)
            {
                Logger.WriteLine("GAUpdateKeyAssignment: cannot parse type of key assignment");
                return false;
            }
            if (!s_batchRequests.Keys.Contains(keyAssignment.ID)) // create new one
            {
                return GACreateRequest(keyAssignment.ID, category, action_info.Item1, "NA", action_info.Item2);
            }
            else return GAModifyRequest(keyAssignment.ID, category, action_info.Item1, "NA", action_info.Item2);
        }

        /// <summary>
        /// Adds one batch request, with a fresh GUID, for each argument that is not null. The
        /// result is the outcome of the last request made, or false when every argument is null.
        /// Volumes are rounded half up with (Int32)(v + 0.5): 42.5 becomes 43 and 42.4 becomes 42.
        /// </summary>
        public static Boolean GACreateHeadsetAutioSetting(
            Boolean? isVolumeOn = null,
            Double? volumeValue = null,
            Boolean? isMicOn = null,
            Double? micValue = null,
            Boolean? isMicMonitorOn = null,
            Boolean? isSurroundSoundOn = null,
            Boolean? isAutoOptimizeOn = null,
            Int32? gameChatBalance = null,
            Boolean? isDTSOn = null,
            Boolean? isEQOn = null,
            List<EqualizerPreset> eQPresets = null)
        {
            Boolean success = false;

            if (isVolumeOn != null)
            {
                success = GACreateRequest("Headset", "HeadsetVolumeToggle", "NA", new Dictionary<String, String>() { { "Switch", isVolumeOn == true ? "On" : "Off" } });
            }
            if (volumeValue != null)
            {
                success = GACreateRequest("Headset", "HeadsetVolumeAdjustment", "NA", new Dictionary<String, String>() { { "Scale", ((Int32)(volumeValue + 0.5)).ToString() } });
            }
            if (isMicOn != null)
            {
                success = GACreateRequest("Headset", "HeadsetMicrophoneToggle", "NA", new Dictionary<String, String>() { { "Switch", isMicOn == true ? "On" : "Off" } });
            }
            if (micValue != null)
            {
                success = GACreateRequest("Headset", "HeadsetMicrophoneAdjustment", "NA", new Dictionary<String, String>() { { "Scale", ((Int32)(micValue + 0.5)).ToString() } });
            }
            if (isMicMonitorOn != null)
            {
                success = GACreateRequest("Headset", "HeadsetMicMonitoringToggle", "NA", new Dictionary<String, String>() { { "Switch", isMicMonitorOn == true ? "On" : "Off" } });
            }
            if (isSurroundSoundOn != null)
            {
                success = GACreateRequest("Headset", "HeadsetSurroundSoundToggle", "NA", new Dictionary<String, String>() { { "Switch", isSurroundSoundOn == true ? "On" : "Off" } });
            }
            if (isAutoOptimizeOn != null)
            {
                success = GACreateRequest("Headset", "HeadsetAutoOptimizeCheck", "NA", new Dictionary<String, String>() { { "Switch", isAutoOptimizeOn == true ? "On" : "Off" } });
            }
            if (gameChatBalance != null)
            {
                // The game/chat balance is an integer and is sent as is.
                success = GACreateRequest("Headset", "HeadsetGameChatBalanceAdjustment", "NA", new Dictionary<String, String>() { { "Scale", gameChatBalance.ToString() } });
            }
            if (isDTSOn != null)
            {
                success = GACreateRequest("Headset", "HeadsetDTSToggle", "NA", new Dictionary<String, String>() { { "Switch", isDTSOn == true ? "On" : "Off" } });
            }
            if (isEQOn != null)
            {
                success = GACreateRequest("Headset", "HeadsetEQToggle", "NA", new Dictionary<String, String>() { { "Switch", isEQOn == true ? "On" : "Off" } });
                // When EQ is switched on, each preset in eQPresets gets a HeadsetEQSetting request
                // keyed by the preset's own ID, with bands such as "32Hz: 3, 64Hz: -1". eQPresets
                // is read only in this branch, so callers must pass it whenever isEQOn is true.
                if (isEQOn == true)
                {
                    StringBuilder sb = new StringBuilder();
                    String bands = "NA";
                    foreach (EqualizerPreset equalizerPreset in eQPresets)
                    {
                        foreach (var bandSetting in equalizerPreset.Bands)
                        {
                            sb.Append($"{bandSetting.Frequency}Hz: {bandSetting.Gain}");
                            sb.Append(", ");
                        }
                        if (sb.Length > 0)
                        {
                            bands = sb.Remove(sb.Length - 2, 2).ToString();
                            sb = sb.Clear();
                        }
                        success = GACreateRequest(equalizerPreset.ID, "Headset", "HeadsetEQSetting", "NA", new Dictionary<String, String>() { { "Frequency bands", bands } });
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Microphone version of the audio setting requests, with one fresh-GUID request per
        /// argument that is not null. Volume and monitor values are rounded half up. The headphone
        /// value uses its default text form, and the polar pattern uses its enum name.
        /// </summary>
        public static Boolean GACreateMicAutioSetting(
            Boolean? isMicOn = null,
            Double? micValue = null,
            Boolean? isMicMonitorOn = null,
            Double? micMonitorValue = null,
            Boolean? isMicHeadphone = null,
            Double? micHeadphoneVaule = null,
            PolarPattern? pattern = null)
        {
            Boolean success = false;
            if (isMicOn != null)
            {
                success = GACreateRequest("Microphone", "MICVolumeToggle", "NA", new Dictionary<String, String>() { { "Switch", isMicOn == true ? "On" : "Off" } });
            }
            if (micValue != null)
            {
                success = GACreateRequest("Microphone", "MICVolumeAdjustment", "NA", new Dictionary<String, String>() { { "Scale", ((Int32)(micValue + 0.5)).ToString() } });
            }
            if (isMicMonitorOn != null)
            {
                success = GACreateRequest("Microphone", "MICMonitorToggle", "NA", new Dictionary<String, String>() { { "Switch", isMicMonitorOn == true ? "On" : "Off" } });
            }
            if (micMonitorValue != null)
            {
                success = GACreateRequest("Microphone", "MICMonitorAdjustment", "NA", new Dictionary<String, String>() { { "Scale", ((Int32)(micMonitorValue + 0.5)).ToString() } });
            }
            if (isMicHeadphone != null)
            {
                success = GACreateRequest("Microphone", "MICHeadphoneToggle", "NA", new Dictionary<String, String>() { { "Switch", isMicHeadphone == true ? "On" : "Off" } });
            }
            if (micHeadphoneVaule != null)
            {
                success = GACreateRequest("Microphone", "MICHeadphoneAdjustment", "NA", new Dictionary<String, String>() { { "Scale", micHeadphoneVaule.ToString() } });
            }
            if (pattern != null)
            {
                success = GACreateRequest("Microphone", "MICPolarSelection", "NA", new Dictionary<String, String>() { { "Polar pattern", pattern.ToString() } });
            }
            return success;
        }

        /// <summary>
        /// Replaces the Switch dimension of an existing batch entry with On or Off. GAModifyRequest
        /// first removes every other custom dimension except the timestamp.
        /// </summary>
        public static Boolean GAUpdateSwitch(Guid guid, Boolean isOn)
        {
            return GAModifyRequest(guid, custom: new Dictionary<String, String>() { { "Switch", isOn == true ? "On" : "Off" } });
        }

        /// <summary>
        /// Double values are rounded half up and Int32 values are used as is. Any other T passes an
        /// empty dictionary, which still strips the entry's custom dimensions except the timestamp.
        /// </summary>
        public static Boolean GAUpdateScale<T>(Guid guid, T value)
        {
            var d = new Dictionary<String, String>();
            Type type = typeof(T);
            if (type.Equals(typeof(Double)))
            {
                d = new Dictionary<String, String>() { { "Scale", ((Int32)(Convert.ToDouble(value) + 0.5)).ToString() } };
            }
            else if (type.Equals(typeof(Int32)))
            {
                d = new Dictionary<String, String>() { { "Scale", Convert.ToInt32(value).ToString() } };
            }
            return GAModifyRequest(guid, custom: d);
        }

        /// <summary>
        /// Replaces all custom dimensions of the entry, except the timestamp, with the given
        /// name/value pairs.
        /// </summary>
        public static Boolean GAUpdateCustom(Guid guid, Dictionary<String, String> custom)
        {
            return GAModifyRequest(guid, custom: custom);
        }

        /// <summary>
        /// Formats the bands as "FrequencyHz: Gain" joined by ", ". It then updates the entry for
        /// guid if one exists, or creates a HeadsetEQSetting entry otherwise. A preset with no
        /// bands sends NA.
        /// </summary>
        public static Boolean GAUpdateEqalizer(Guid guid, EqualizerPreset eQPreset)
        {
            StringBuilder sb = new StringBuilder();
            String bands = "NA";
            foreach (var bandSetting in eQPreset.Bands)
            {
                sb.Append($"{bandSetting.Frequency}Hz: {bandSetting.Gain}");
                sb.Append(", ");
            }
            if (sb.Length > 0)
            {
                bands = sb.Remove(sb.Length - 2, 2).ToString();
                sb = sb.Clear();
            }
            if (s_batchRequests.ContainsKey(guid))
                return GAModifyRequest(guid, custom: new Dictionary<String, String>() { { "Frequency bands", bands } });
            else
                return GACreateRequest(guid, "Headset", "HeadsetEQSetting", "NA", new Dictionary<String, String>() { { "Frequency bands", bands } });
        }
        #endregion

        #region 【Asynchronized sending process】
        /// <summary>
        /// Signals the background loop to end after its current pass. Requests still in s_requests
        /// are not posted.
        /// </summary>
        public static void GAStopSendingProcess()
        {
            s_cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Posts every stored batch request in chunks of 20, adding the client-id dimension and
        /// ClientId parameter to each first. Null entries are skipped. Example: 45 requests are
        /// posted as 20, 20 and then 5. The posts are not awaited, and s_batchRequests is left as
        /// it is.
        /// </summary>
        public static void GAStartSendingBatchRequests()
        {
            var request_list = s_batchRequests.Values.ToList();
            var list = new List<IGoogleAnalyticsRequest>();
            foreach (var request in request_list)
            {
                if (request == null) continue;
                request.Parameters.Add(new CustomDimension(SysInfo.id, customDimMap["Client ID"]));
                request.Parameters.Add(new ClientId(SysInfo.id));
                list.Add(request);
                if (list.Count == 20)
                {
                    s_GARequestHelper.CreateBatchRequest(list).PostAsync();
                    list.Clear();
                }
            }
            if (list.Count > 0)
            {
                s_GARequestHelper.CreateBatchRequest(list).PostAsync();
            }
            return;
        }

        /// <summary>
        /// Queues one Statistic/SystemInfo event carrying the hardware and OS values from SysInfo
        /// as dimensions 24 to 37, keyed by index. The Client ID dimension is added later by the
        /// sender.
        /// </summary>
        public static void GASendSysInfo()
        {
            var d = new Dictionary<Byte, String>()
            {
                { customDimMap["CPU ID"], SysInfo.cpuID },
                { customDimMap["CPU model"], SysInfo.cpuModel },
                { customDimMap["Motherboard SN"], SysInfo.mbSerialNumber },
                { customDimMap["Motherboard model"], SysInfo.mbModel },
                { customDimMap["MAC address"], SysInfo.macAddress },
                { customDimMap["DRAM model"], SysInfo.dramModel },
                { customDimMap["DRAM size"], SysInfo.dramSize },
                { customDimMap["GPU model"], SysInfo.gpuModel },
                { customDimMap["GPU memory size"], SysInfo.gpuMemSize },
                { customDimMap["System model"], SysInfo.systemModel },
                { customDimMap["OS build"], SysInfo.osBuild },
                { customDimMap["OS region"], SysInfo.osRegion },
                { customDimMap["OS language"], SysInfo.osLanguage },
                { customDimMap["Time zone"], SysInfo.timeZone }
            };
            GAEvent("Statistic", "SystemInfo", "NA", d);
        }

        /// <summary>
        /// Body of the background task started by Instance. It first polls once a second, up to
        /// MAX_UI_ACTION_ENTRIES times, for SysInfo.id. It then loops: dequeue one request, add the
        /// client-id dimension and ClientId, post without awaiting, and pause 50 ms; with an empty
        /// queue it waits 1 s. An exception is logged and the loop goes on. On cancellation it
        /// clears the factory so the next Instance read starts afresh.
        /// </summary>
        private static void GASendingProcess()
        {
            int i = 0;
            // wait for getting id from custom method
            for (i = 0; i < MAX_UI_ACTION_ENTRIES; i++)
            {
                if (SysInfo.id != String.Empty)
                    break;
                Thread.Sleep(1000);
            }

            do
            {
                if (s_requests.Count > 0)
                {
                    try
                    {
                        IsBusy = true;
                        IGoogleAnalyticsRequest request;
                        lock (s_requests) { request = s_requests.Dequeue(); }
                        request.Parameters.Add(new CustomDimension(SysInfo.id, customDimMap["Client ID"]));
                        request.PostAsync(new ClientId(SysInfo.id));
                        IsBusy = false;
                        // SpinUntil with a predicate that is never true just waits for the
                        // timeout, here 50 ms between posts.
                        SpinWait.SpinUntil(() => false, 50);
                    }
                    catch (Exception ex)
                    {
                        IsBusy = false;
                        Logger.WriteLine("GASendingProcess exception:" + ex.Message);
                    }
                }
                else
                {
                    SpinWait.SpinUntil(() => false, 1000);
                }
            } while (!s_cancellationTokenSource.Token.IsCancellationRequested);
            s_GARequestHelper = null;
        }
        #endregion

        #region 【public method】

        #region 【internal used method】

        #region 【sentry report】

        /// <summary>
        /// Reports under the "device" key with the short title of the device model, through
        /// ReportException and its EnableAnalytics check.
        /// </summary>
        public static void ReportDeviceException(Exception ex, SelviTecDevice device)
        {
            ReportException(ex, "device", device.Model.GetShortDeviceTitle());

        }

        /// <summary>
        /// Same as above, with a caller-supplied event message instead of "Unknown Error".
        /// </summary>
        public static void ReportDeviceException(String message, Exception ex, SelviTecDevice device)
        {
            ReportException(message, ex, "device", device.Model.GetShortDeviceTitle());

        }

        /// <summary>
        /// Fatal events are sent only when analytics is enabled. Application_ThreadException calls
        /// this for exceptions on the UI thread.
        /// </summary>
        public static void ReportFatal(Exception ex)
        {
            if (!Settings.Instance.EnableAnalytics)
            {
                return;
            }
            SentryReportFatal(ex);
        }

        /// <summary>
        /// Single key/value shortcut for the dictionary overload, sent at Error level as a message
        /// event without an exception.
        /// </summary>
        public static void ReportError(String message, String key, Object val)
        {
            ReportError(message, new Dictionary<String, Object>() { [key] = val });
        }

        public static void ReportError(String message, Dictionary<String, Object> info)
        {
            if (!Settings.Instance.EnableAnalytics)
            {
                return;
            }
            SentryReport(message, info, SentryLevel.Error);
        }

        public static void ReportInfo(String message, Dictionary<String, Object> info)
        {
            if (!Settings.Instance.EnableAnalytics)
            {
                return;
            }
            SentryReport(message, info, SentryLevel.Info);
        }


        /// <summary>
        /// Single key/value shortcut. Exceptions reported without a message get "Unknown Error" as
        /// the event message.
        /// </summary>
        public static void ReportException(Exception ex, String key, Object value)
        {
            ReportException(ex, new Dictionary<String, Object>() { [key] = value });
        }

        public static void ReportException(Exception ex, Dictionary<String, Object> info)
        {
            if (!Settings.Instance.EnableAnalytics)
            {
                return;
            }
            SentryReportException(ex, "Unknown Error", info);
        }

        public static void ReportException(String message, Exception ex, String key, Object value)
        {
            ReportException(message, ex, new Dictionary<String, Object>() { [key] = value });
        }

        public static void ReportException(String message, Exception ex, Dictionary<String, Object> info = null)
        {
            if (!Settings.Instance.EnableAnalytics)
            {
                return;
            }
            SentryReportException(ex, message, info);
        }


        /// <summary>
        /// Wraps the device summary so that any failure while reading presets or adding tags is
        /// reported as an exception instead of reaching the caller.
        /// </summary>
        public static void ReportDeviceSettings(SelviTecDevice device, Preset preset)
        {
            try
            {
                if (!Settings.Instance.EnableAnalytics)
                {
                    return;
                }
                SentryReportDeviceSettings(device, preset);
            }
            catch (Exception ex)
            {
                AnalyticsCenter.ReportException("ReportDeviceSettings", ex);
            }
        }

        /// <summary>
        /// Starts a Sentry flush with a 3-second timeout but does not wait for it, unlike
        /// SentryReportFatal.
        /// </summary>
        public static void Flush()
        {
            if (!Settings.Instance.EnableAnalytics)
            {
                return;
            }
            SentrySdk.FlushAsync(new TimeSpan(0, 0, 3));
        }

        /// <summary>
        /// Merges info into tagInfos and moves "user" to the Sentry user. Then, in the scope
        /// callback, it moves the hardware keys into Sentry contexts and sets the rest as scope
        /// tags. A later call overwrites matching tag keys. A null info is itself captured as an
        /// exception instead of being merged.
        /// </summary>
        public static void SetupExtraInfo(Dictionary<String, String> info)
        {
            if (info == null)
            {
                SentrySdk.CaptureException(new Exception("No tagInfos"));
                return;
            }

            foreach (var key in info.Keys)
            {
                tagInfos[key] = info[key];
            }

            if (tagInfos.ContainsKey("user"))
            {
                username = tagInfos["user"];
                tagInfos.Remove("user");
            }
            // The environment tag is set after merging, so it replaces any "environment" value in
            // info.
            tagInfos["environment"] = ENVIRONMENT;

            SentrySdk.ConfigureScope(o =>
            {
                Int64 v = 0;
                if (!String.IsNullOrEmpty(username))
                {
                    o.User = new SentryUser() { Username = username };
                }

                // The app version comes from the package identity and replaces the assembly
                // version set in SetupAnalyticsCenter4Sentry. Package.Current requires the process
                // to run with package identity.
                o.Contexts.App.StartTime = DateTime.Now;
                var os = Package.Current.Id.Version;
                o.Contexts.App.Version = $"{os.Major}.{os.Minor}.{os.Build}.{os.Revision}";
                o.Contexts.App.Name = "production"; // device is userful to separate the release version and debug version
                o.Contexts.OperatingSystem.Name = "Windows 10";
                o.Contexts.OperatingSystem.Version = Common.Utils.OSProductVersion;
                o.Contexts.OperatingSystem.Build = Common.Utils.OSVersion.ToString();
                if (tagInfos.ContainsKey("motherboard"))
                {
                    o.Contexts.Device.Model = tagInfos["motherboard"];
                    tagInfos.Remove("motherboard");
                }
                if (tagInfos.ContainsKey("cpu"))
                {
                    o.Contexts.Device.Architecture = tagInfos["cpu"];
                    tagInfos.Remove("cpu");
                }
                if (tagInfos.ContainsKey("memorysize"))
                {
                    // TryParse leaves 0 when the text is not a whole number, so a bad value is
                    // stored as memory size 0.
                    Int64.TryParse(tagInfos["memorysize"], out v);
                    o.Contexts.Device.MemorySize = v;
                    tagInfos.Remove("memorysize");
                }
                if (tagInfos.ContainsKey("screenResolution"))
                {
                    o.Contexts.Device.ScreenResolution = tagInfos["screenResolution"];
                    tagInfos.Remove("screenResolution");
                }
                if (tagInfos.ContainsKey("gpuName"))
                {
                    o.Contexts.Gpu.Name = tagInfos["gpuName"];
                    tagInfos.Remove("gpuName");
                }
                if (tagInfos.ContainsKey("gpuMemorySize"))
                {
                    Int64.TryParse(tagInfos["gpuMemorySize"], out v);
                    // Treated as bytes and converted to megabytes by two divisions by 1024.
                    // Example: "4293918720" gives 4095. Text that is not a whole number gives 0.
                    o.Contexts.Gpu.MemorySize = (Int32)(v / 1024 / 1024);
                    tagInfos.Remove("gpuMemorySize");
                }
                // Whatever keys remain after the moves above become scope tags on every event.
                o.SetTags(tagInfos);
            });
        }

        /// <summary>
        /// Sent at Info level through ReportInfo, so it follows the EnableAnalytics setting.
        /// </summary>
        public static void ReportFirmwareUpdateFailed(SelviTecDevice device)
        {
            var info = new Dictionary<String, Object>();
            info.Add("Device", device.GetDeviceTitle());
            info.Add("Version", device.Version.ToString());
            AnalyticsCenter.ReportInfo("Update Firmware Failed", info);
        }

        public static void ReportUIStatistics()
        {
            try
            {
                if (!Settings.Instance.EnableAnalytics)
                {
                    return;
                }
                SentryReportUIStatistics();
            }
            catch (Exception ex)
            {
                AnalyticsCenter.ReportException("ReportUIStatistics", ex);
            }
        }

        public static void ReportPresetStatistics()
        {
            try
            {
                if (!Settings.Instance.EnableAnalytics)
                {
                    return;
                }
                SentryReportPresetStatistics();
            }
            catch (Exception ex)
            {
                AnalyticsCenter.ReportException("ReportPresetStatistics", ex);
            }
        }

        /// <summary>
        /// UI statistics are sent before preset statistics. Each has its own try/catch, so a
        /// failure in one does not stop the other.
        /// </summary>
        public static void ReportAppLifeCycleStatistics()
        {
            ReportUIStatistics();
            ReportPresetStatistics();
        }

        /// <summary>
        /// Uses two FILETIME timestamps kept in Settings: device usage is sent every 7 days and the
        /// system info event every 14. Each branch stores the current time and saves only after
        /// reporting. Example: with the last device report 8 days ago, it sends device-count and
        /// the model titles, then clears the stored device list so the next period starts fresh.
        /// </summary>
        public static void ReportWeeklyStatistics()
        {
            try
            {
                if (!Settings.Instance.EnableAnalytics)
                {
                    return;
                }
                var settings = Settings.Instance;
                var now = DateTime.Now;
                var lastTime = DateTime.FromFileTime(settings.SentryTimestamp1);
                var info = new Dictionary<String, Object>();
                if (now.Subtract(lastTime).TotalDays >= 7)
                {
                    info.Add("device-count", settings.Devices.Count);
                    for (Int32 i = 0; i < settings.Devices.Count; i++)
                    {
                        info.Add($"model {i}", settings.Devices[i].GetShortDeviceTitle());
                    }
                    ReportInfo("Device Usage", info);
                    settings.SentryTimestamp1 = now.ToFileTime();
                    settings.Devices.Clear();
                    settings.Save();
                }
                lastTime = DateTime.FromFileTime(settings.SentryTimestamp2);
                if (now.Subtract(lastTime).TotalDays >= 14)
                {
                    // Sends the same info dictionary as above. It holds the device data when the
                    // 7-day branch ran in this call and is empty otherwise.
                    ReportInfo("StatisticSystemInfo", info);

                    settings.SentryTimestamp2 = now.ToFileTime();
                    settings.Save();
                }

            }
            catch (Exception ex)
            {
                AnalyticsCenter.ReportException("ReportWeeklyStatistics", ex);
            }
        }


        /// <summary>
        /// Captures the message first to get an event id, then attaches the comments as feedback
        /// tied to that id. It does not check EnableAnalytics.
        /// </summary>
        internal static void ReportUserFeedback(String message, String comments)
        {
            var id = SentrySdk.CaptureMessage(message, SentryLevel.Info);
            SentrySdk.CaptureFeedback(new SentryFeedback(comments, "feedback@vendor.example", null, null, null, id));
        }

        #endregion

        #region 【Machine Info】

        /// <summary>
        /// Runs a single-value wmic query and returns the second output line, trimmed, since wmic
        /// prints a header line first. Example: output "Name\r\nSome CPU\r\n" gives "Some CPU".
        /// Returns an empty string when there is no second line.
        /// </summary>
        static private String QueryWMIC(String query)
        {
            wmic_args = query;
            var results = QueryWMICResults();
            if (results != null && results.Length > 1)
            {
                return results[1].Trim();
            }
            return String.Empty;
        }

        /// <summary>
        /// Runs wmic with wmic_args in a hidden window, reads all of stdout as UTF-8 and splits it
        /// on '\n'. Lines keep any trailing '\r', so callers Trim them. WOW64 file system
        /// redirection is turned off for the call and restored in finally when an old state was
        /// saved, so a 32-bit process reaches the native wmic. Any failure returns an empty array.
        /// </summary>
        static private String[] QueryWMICResults()
        {
            IntPtr oldState = IntPtr.Zero;
            Win32API.Wow64DisableWow64FsRedirection(ref oldState);
            String args = "";

            args = wmic_args ?? "";

            try
            {
                ProcessStartInfo si = new ProcessStartInfo("wmic", args);
                si.RedirectStandardOutput = true;
                si.UseShellExecute = false;
                si.CreateNoWindow = true;
                si.WindowStyle = ProcessWindowStyle.Hidden;
                si.StandardOutputEncoding = Encoding.UTF8;

                Process p = Process.Start(si);

                String result = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Dispose();
                return result?.Split(new Char[] { '\n' });

            }
            catch (Exception)
            { }
            finally
            {
                if (oldState != IntPtr.Zero)
                {
                    Win32API.Wow64RevertWow64FsRedirection(ref oldState);
                }
            }
            return new String[] { };
        }

        /// <summary>
        /// Filled once by GetMachineInfo and exposed through MachineInfo. The same dictionary is
        /// passed to SetupExtraInfo and to GetSysInfo.
        /// </summary>
        static private Dictionary<String, String> _machineInfo = new Dictionary<String, String>();

        public static Dictionary<String, String> MachineInfo { get => _machineInfo; }

        /// <summary>
        /// Collects hardware and OS facts through a series of wmic queries, builds a hashed uid and
        /// a cpuID-mbSN id, and stores them in _machineInfo with empty values removed. It then
        /// copies the results into SysInfo even if collection stopped part way. Any exception ends
        /// the remaining collection and is passed to SentrySdk.CaptureException.
        /// </summary>
        static private void GetMachineInfo()
        {
            try
            {

                // cpu and cpu SN
                var cpu = QueryWMIC("cpu get name");
                var mb = QueryWMIC("baseboard get product");
                // Only the first PCI adapter's MAC is kept, because QueryWMIC returns only the
                // line after the header.
                var mac = QueryWMIC("path Win32_NetworkAdapter where \"PNPDeviceID like 'PCI%'\" get MACAddress");
                if (mac == String.Empty)
                {
                    mac = "00:00:00:00:00:00";
                }

                // dram
                wmic_args = "memorychip get Manufacturer";
                var memories = QueryWMICResults();
                wmic_args = "memorychip get PartNumber";
                var memories2 = QueryWMICResults();
                var sb = new StringBuilder();
                var dram = String.Empty;

                // Starts at 1 to skip the header. Each manufacturer row is paired with the part
                // number at the same index, giving "Maker: Part, ...". A missing part-number row
                // is skipped by the inner catch.
                for (Int32 i = 1; i < memories.Length; i++)
                {
                    var row = memories[i].Trim();
                    if (String.IsNullOrEmpty(row)) continue;

                    try
                    {
                        sb.Append(row + ": " + memories2[i].Trim() + ", ");
                    }
                    catch (Exception)
                    { }
                }
                dram = sb.Remove(sb.Length - 2, 2).ToString();
                sb = sb.Clear();

                // RAM
                wmic_args = "memorychip get capacity";
                // Sums module capacities in bytes; rows that do not parse add 0.
                memories = QueryWMICResults();

                Double memorySize = 0;
                for (Int32 i = 1; i < memories.Length; i++)
                {
                    var row = memories[i].Trim();
                    if (String.IsNullOrEmpty(row)) continue;

                    try
                    {
                        Double d = 0;
                        Double.TryParse(row, out d);

                        memorySize += d;
                    }
                    catch (Exception)
                    { }
                }

                // Bytes to GiB, rounded half up. Example: two modules of 8589934592 bytes sum to
                // 17179869184, which is 16.0 and gives "16".
                String dramSize = ((Int32)(memorySize / 1024 / 1024 / 1024 + 0.5)).ToString();

                // screen resolution
                wmic_args = "desktopmonitor get screenheight, screenwidth";
                // Each monitor row is trimmed and joined with ";". Whitespace inside a row is
                // turned into "x" further down. Example: "1080   1920" and "768   1024" become
                // "1080x1920;768x1024".
                memories = QueryWMICResults();
                String screenResolution = String.Empty;
                for (Int32 i = 1; i < memories.Length; i++)
                {
                    var row = memories[i];

                    if (String.IsNullOrEmpty(row) || String.IsNullOrEmpty(row.Trim())) continue;
                    if (screenResolution.Length > 0) screenResolution += ";";
                    screenResolution += row.Trim();
                }

                // screen resolution
                if (String.IsNullOrEmpty(screenResolution))
                {
                    // Falls back to the primary screen bounds, width first, when wmic gives no
                    // rows.
                    var area = Screen.PrimaryScreen.Bounds;
                    screenResolution = $"{area.Width} {area.Height}";
                }
                if (!String.IsNullOrEmpty(screenResolution))
                {
                    screenResolution = screenResolution.Trim();
                    // Every run of whitespace becomes "x". Example: "1920 1080" gives "1920x1080".
                    screenResolution = Regex.Replace(screenResolution, @"\s+", "x");
                }

                // timezone
                var timezone = QueryWMIC("timezone get caption");

                var cpuID = QueryWMIC("cpu get processorid");
                var mbSN = QueryWMIC("baseboard get serialnumber");

                // gpu
                wmic_args = "path Win32_videocontroller get name";
                var result1 = QueryWMICResults();
                // Joins every adapter name with ", " and drops the trailing separator afterwards.
                for (Int32 i = 1; i < result1.Length; i++)
                {
                    var row = result1[i].Trim();
                    if (String.IsNullOrEmpty(row)) continue;

                    try
                    {
                        sb.Append(row).Append(", ");
                    }
                    catch (Exception)
                    { }
                }

                var gpu = sb.Remove(sb.Length - 2, 2).ToString();
                sb = sb.Clear();

                wmic_args = "path Win32_videocontroller get adapterram";
                result1 = QueryWMICResults();

                for (Int32 i = 1; i < result1.Length; i++)
                {
                    var row = result1[i].Trim();
                    if (String.IsNullOrEmpty(row)) continue;
                    try
                    {
                        Double d = 0;
                        Double.TryParse(row, out d);

                        // Each adapter's memory goes from bytes to GiB, rounded half up. Example:
                        // 4293918720 bytes is 3.999 and gives 4, and several adapters give a list
                        // such as "4, 8".
                        sb.Append(((Int32)(d / 1024 / 1024 / 1024 + 0.5)).ToString()).Append(", ");

                    }
                    catch (Exception)
                    { }
                }
                var gpuMemSize = sb.Remove(sb.Length - 2, 2).ToString();
                sb = sb.Clear();

                // uid is built from the first 16 bytes of SHA-256 over the cpuID text followed by
                // the MAC text, written as 32 upper-case hex characters. If hashing fails twice,
                // it becomes "Unknown".
                var uid = String.Empty;
                try
                {
                    using (SHA256 sha256Hash = SHA256.Create())
                    {
                        // ComputeHash - returns byte array  
                        byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(cpuID + mac));

                        // Convert byte array to a string   
                        uid = $"{bytes[0]:X2}{bytes[1]:X2}{bytes[2]:X2}{bytes[3]:X2}{bytes[4]:X2}{bytes[5]:X2}{bytes[6]:X2}{bytes[7]:X2}{bytes[8]:X2}{bytes[9]:X2}{bytes[10]:X2}{bytes[11]:X2}{bytes[12]:X2}{bytes[13]:X2}{bytes[14]:X2}{bytes[15]:X2}";
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        using (SHA256 sha256Hash = SHA256.Create())
                        {
                            // ComputeHash - returns byte array  
                            byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(cpuID + mac));

                            // Convert byte array to a string   
                            uid = $"{bytes[0]:X2}{bytes[1]:X2}{bytes[2]:X2}{bytes[3]:X2}{bytes[4]:X2}{bytes[5]:X2}{bytes[6]:X2}{bytes[7]:X2}{bytes[8]:X2}{bytes[9]:X2}{bytes[10]:X2}{bytes[11]:X2}{bytes[12]:X2}{bytes[13]:X2}{bytes[14]:X2}{bytes[15]:X2}";
                        }
                    }
                    catch (Exception)
                    {
                        uid = "Unknown";
                    }
                }

                // The names are swapped relative to their use: region holds the UI language name
                // and country holds the region name. They are stored as os.language and os.region
                // respectively.
                var region = System.Globalization.CultureInfo.CurrentUICulture.EnglishName;
                var country = System.Globalization.RegionInfo.CurrentRegion.EnglishName;
                var osBuild = QueryWMIC("os get Caption") + ", " + QueryWMIC("os get BuildNumber");
                var systemModel = QueryWMIC("csproduct get Vendor") + ", " + QueryWMIC("csproduct get Name");

                // id joins the CPU id and the board serial with a dash. Through GetSysInfo it
                // becomes SysInfo.id, which GASendingProcess waits for and attaches as the client
                // id of every Google Analytics hit.
                var id = cpuID + "-" + mbSN;
                _machineInfo.Add("cpu", cpu);
                _machineInfo.Add("motherboard", mb);
                _machineInfo.Add("cpuID", cpuID);
                _machineInfo.Add("mbSerialNumber", mbSN);
                _machineInfo.Add("dramModel", dram);
                // Both the raw byte total and the rounded GiB figure are kept. SetupExtraInfo
                // reads the raw one for the Sentry device context.
                _machineInfo.Add("memorysize", memorySize.ToString());
                _machineInfo.Add("memorySize(GB)", dramSize);
                _machineInfo.Add("timezone", timezone);
                _machineInfo.Add("os.region", country);
                _machineInfo.Add("os.language", region);
                _machineInfo.Add("osBuild", osBuild);
                _machineInfo.Add("gpuName", gpu);
                _machineInfo.Add("gpuMemorySize", gpuMemSize);
                _machineInfo.Add("screenResolution", screenResolution);
                _machineInfo.Add("macAddress", mac);
                _machineInfo.Add("systemModel", systemModel);
                _machineInfo.Add("id", id);
                _machineInfo.Add("uid", uid); // anonomous id

                (from kv in _machineInfo where String.IsNullOrEmpty(kv.Value) select kv.Key).ToList().ForEach(o => _machineInfo.Remove(o));
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }

            // Runs after the try/catch, so SysInfo is filled from whatever entries were gathered,
            // with missing ones as empty strings.
            GetSysInfo(MachineInfo);
        }

        #endregion

        #region 【sentry】

        /// <summary>
        /// Order matters here. Machine info is gathered first, then Sentry is initialised, then
        /// SetupExtraInfo tags the scope with that info, and the exception handlers are hooked
        /// last. Release and app version come from the assembly version of the Program type.
        /// </summary>
        private static void SetupAnalyticsCenter4Sentry()
        {
            var name = System.Reflection.Assembly.GetAssembly(typeof(Program)).GetName();

            var version = name.Version;

            GetMachineInfo();

            var options = new SentryOptions();
            // An empty DSN turns Sentry off.
            options.Dsn = Environment.GetEnvironmentVariable("SENTRY_DSN") ?? "";
            // Keeps at most one event waiting in the Sentry send queue.
            options.MaxQueueItems = 1;
            options.Environment = ENVIRONMENT;
            options.AttachStacktrace = true;
            options.Release = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";

            SentrySdk.Init(options);

            SentrySdk.ConfigureScope(o =>
            {
                o.Contexts.App.StartTime = DateTime.Now;
                o.Contexts.App.Version = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
                o.Contexts.App.Name = "NGENUITY.win32"; // device is userful to separate the release version and debug version
                o.Contexts.OperatingSystem.Name = "Windows 10";
                o.Contexts.OperatingSystem.Version = Common.Utils.OSProductVersion;
                o.Contexts.OperatingSystem.Build = Common.Utils.OSVersion.ToString();

                o.SetTag("environment", ENVIRONMENT);
            });
            SetupExtraInfo(_machineInfo);

            // Non-UI unhandled exceptions are only written to the log, not sent to Sentry.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // CatchException sends UI thread exceptions to Application.ThreadException, which
            // reports them as fatal instead of ending the process. This mode must be set before
            // the application creates any window.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Application_ThreadException;
        }




        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.WriteLine(e);
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ReportFatal(e.Exception);
        }



        #endregion

        #endregion


        #endregion

        #endregion
    }
}
