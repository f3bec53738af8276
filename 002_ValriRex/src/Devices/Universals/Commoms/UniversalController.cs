/*
 * Translates between a SelviTec device and the app's models in both directions. Incoming report
 * buffers enter through HandleReceivedBuffers, which uses the report and sub-report bytes to cache
 * device and battery information, track the running profile, forward key presses and DPI changes,
 * and drive the sleep and wake logic in WirelessDeviceHandler. Going out, CreateKeyAssignCMD and
 * CreateMacroAssignCMD turn model key assignments and macros into device command objects. They
 * resolve each source key against the cached DeviceInformation, so a Device response must have
 * arrived before either is called. Two periodic watchers poll battery and connection status on
 * wireless devices; they must be created before any Start or Stop call, and WirelessDeviceHandler
 * starts and stops them as the link comes and goes.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Devices.Universals.Models;
using ValriRex.Devices.Universals.Commands;
using ValriRex.Devices.Universals.Models.KeyAssigns;
using Model = ValriRex.Model;

namespace ValriRex.Devices.Universals.Commoms
{
    internal class UniversalController
    {
        /// <summary>
        /// Device whose state this controller writes (Battery, ChargingStatus, Sleeping, UniqueID,
        /// ColorSkin, LowBatteryThreshold) and whose query methods it calls; set once in the
        /// constructor.
        /// </summary>
        private readonly SelviTecDevice _selviTecDevice;

        /// <summary>
        /// Fixed delay given to every press in converted macros, to each step of the built-in
        /// shortcut macros, and to the extra press before a wheel step. GetDelayInterval also uses
        /// it as its fallback interval.
        /// </summary>
        private const int MACRO_PRESSED_DELAY = 30; 
        /// <summary>
        /// Inclusive bounds checked by ApplyLowBatteryThreshold: 5 and 25 pass, while 4 and 26
        /// throw.
        /// </summary>
        private const int LOWBATTERYTHRESHOLDMIN = 5;
        private const int LOWBATTERYTHRESHOLDMAX = 25;
        /// <summary>
        /// Number of battery queries sent one after another when a sleeping wireless device wakes
        /// up.
        /// </summary>
        private const int BATTERY_QUERY_TIMES = 3;

        /// <summary>
        /// Both watchers stay null until the matching Create method runs. The Start and Stop
        /// methods read them without a null check, so creation must come first.
        /// </summary>
        private Watcher _batteryWatcher;
        private Watcher _connectionWatcher;

        /// <summary>
        /// Null until the first Device report with sub-report 0x01 is parsed; key handling and both
        /// Create*CMD methods read its Category.
        /// </summary>
        internal DeviceInforPayload DeviceInformation { get; private set; }

        /// <summary>
        /// Last parsed Battery report, null until one arrives. Charging notifications update the
        /// device directly and leave this payload unchanged.
        /// </summary>
        internal BatteryInfoPayload BatteryInfo { get; private set; }

        /// <summary>
        /// Profile index taken from byte 3 of a CurrentProfile report; null until one has been
        /// received.
        /// </summary>
        internal int? RnningProfile { get; private set; }

        /// <summary>
        /// Raised with true when a connection report or notification carries 0x00 in byte 2, and
        /// with false for any other value.
        /// </summary>
        internal event Action<bool> WirelessStateChanged;

        /// <summary>
        /// The controller keeps this device for its whole lifetime; every update and query goes
        /// through it.
        /// </summary>
        public UniversalController(SelviTecDevice universalDevice)
        {
            _selviTecDevice = universalDevice;
        }

        /// <summary>
        /// Entry point for every report from the device. Byte 0 selects the report kind and byte 1
        /// the sub-report; kinds or sub-reports not matched below are ignored. The method is async
        /// void, so callers cannot await it, and the awaited steps may finish after it returns.
        /// </summary>
        internal async void HandleReceivedBuffers(byte[] buffers, AckChannel<DeviceInforPayload> channel)
        {
            // The buffer needs at least two bytes here, and most cases read further: byte 2 for
            // connection reports and notifications, byte 3 for the profile, byte 4 for key
            // presses.
            var reportType = (ResponseReports)buffers[0];
            var subReportType = buffers[1];

            switch (reportType)
            {
                case ResponseReports.Acknowledge :
                    // Only sub-report 0x01 counts as a command acknowledgement; the whole buffer
                    // is handed to the device's SetCommandsAck.
                    if (subReportType == 0x01) await _selviTecDevice.SetCommandsAck(buffers);
                    break;
                case ResponseReports.Device:
                    if (subReportType == 0x01)
                    {
                        // Cache the parsed information first, because ColorSkin, UniqueID and
                        // later key parsing all read from it.
                        DeviceInformation = new DeviceInforPayload(buffers);
                        _selviTecDevice.ColorSkin = DeviceInformation.ColorSKU;
                        // Joins the three ID bytes from low to high with dashes; for example
                        // LowByte 1, MidByte 2 and HighByte 3 give "1-2-3".
                        _selviTecDevice.UniqueID = $"{DeviceInformation.DeviceID.LowByte}-{DeviceInformation.DeviceID.MidByte}-{DeviceInformation.DeviceID.HighByte}";
                        // Publishes the information on the channel so a caller waiting for the
                        // device-information reply can continue. The device's fields are already
                        // updated by the time this write happens.
                        await channel.WriteAsync(DeviceInformation);
                    } 
                    break;
                case ResponseReports.CurrentProfile:
                    // Only sub-report 0x02 carries the profile, and it is read from byte 3.
                    if (subReportType == 0x02) RnningProfile = buffers[3];
                    break;
                case ResponseReports.Battery:
                    if (subReportType == 0x02)
                    {
                        // Sub-report 0x02 carries battery data. The device's level and charging
                        // fields are set before CheckBatteryNotification runs, so the check sees
                        // the new values.
                        BatteryInfo = new BatteryInfoPayload(buffers);
                        _selviTecDevice.Battery = BatteryInfo.BatteryLevel;
                        _selviTecDevice.ChargingStatus = BatteryInfo.ChargingStatus;
                        _selviTecDevice.CheckBatteryNotification();
                    }
                    break;
                case ResponseReports.Connection:
                    if (subReportType == 0x01)
                    {
                        // A byte 2 of 0x00 means disconnected. The event fires before
                        // WirelessDeviceHandler updates Sleeping, so subscribers still see the
                        // previous Sleeping value.
                        WirelessStateChanged?.Invoke(buffers[2] == 0x00);
                        WirelessDeviceHandler(buffers[2] == 0x00);                     
                    }
                    break;
                case ResponseReports.Notification:
                    // Notifications reuse the sub-report byte as the notification type.
                    HandleNotificationBuffers(buffers, subReportType);
                    break;
            }
        }

        /// <summary>
        /// Applies the same test as the Device case above: the report byte equals Device and the
        /// sub-report is 1. Callers can recognize the device-information reply without dispatching
        /// it.
        /// </summary>
        internal bool IsDeviceInfoResponse(byte[] buffers)
        {
            return buffers[0] == (byte)ResponseReports.Device && buffers[1] == 1;
        }

        /// <summary>
        /// Dispatches unsolicited notifications by their type byte; types without a case fall
        /// through with no effect.
        /// </summary>
        private void HandleNotificationBuffers(byte[] buffers, byte subReportID)
        {
            switch (subReportID)
            {
                case (byte)NotificationType.KeyPress:
                    HandleKeyCodePress(buffers);
                    break;
                case (byte)NotificationType.MouseDpi:
                    // Byte 2 is passed straight through as the new DPI level.
                    _selviTecDevice.OnMouseDPILevelChanged(buffers[2]);
                    break;
                case (byte)NotificationType.BatteryStatus:
                    // Only the charging state comes from this notification; the battery level
                    // keeps its last value from a Battery report. The assignment is skipped when
                    // the status is unchanged.
                    ChargingStatus chargingStatus = BatteryInfoPayload.ConvertChargingStatus(buffers[2]);
                    if (_selviTecDevice.ChargingStatus != chargingStatus)
                    {
                        _selviTecDevice.ChargingStatus = chargingStatus;
                    }
                    break;
                case (byte)NotificationType.WirelessStatus:
                    // Uses the same rule as the Connection report, where 0x00 means disconnected.
                    // Here, though, Sleeping is updated before the event fires.
                    WirelessDeviceHandler(buffers[2] == 0x00);
                    WirelessStateChanged?.Invoke(buffers[2] == 0x00);
                    break;
                case (byte)NotificationType.SleepStatus:
                    // Sleep notifications are accepted and produce no action.
                    break;
            }
        }

        /// <summary>
        /// Forwards a key press to the device as a KeyCode with count 1. Byte 4 must equal 1;
        /// releases and any other value are dropped. Nothing is forwarded until DeviceInformation
        /// is known, and product categories other than mouse and keyboard are ignored.
        /// </summary>
        private void HandleKeyCodePress(byte[] buffers)
        {
            bool isPressed = buffers[4] == 0b00000001;
            if (isPressed)
            {
                // Mouse buttons arrive as a bit mask rather than a key code, so each single bit is
                // translated to its KeyCode.
                if (DeviceInformation != null && DeviceInformation.Category == ProductCategories.Mouse)
                {
                    /* buffers[2] = keycode
                     * 0000 -> Release
                     * 0000 0001 -> Left Single Click
                     * 0000 0010 -> Right Single Click
                     * 0000 0100 -> Middle Single Click
                     * 0000 1000 -> Backward Single Click
                     * 0001 0000 -> Forward Single Click
                     * 0010 0000 -> DPI Single Click*/
                    byte keycode = buffers[2];
                    // Only one set bit is recognized. A byte with two buttons set, such as
                    // 0b00000011 for left and right together, matches no case and is dropped, as
                    // is the release value 0.
                    switch (keycode)
                    {
                        case 0b00000001:
                            _selviTecDevice.OnKeyReceived(KeyCode.MouseButtonLeft, 1);
                            break;
                        case 0b00000010:
                            _selviTecDevice.OnKeyReceived(KeyCode.MouseButtonRight, 1);
                            break;
                        case 0b00000100:
                            _selviTecDevice.OnKeyReceived(KeyCode.MouseButtonMiddle, 1);
                            break;
                        case 0b00001000:
                            _selviTecDevice.OnKeyReceived(KeyCode.MouseButtonBack, 1);
                            break;
                        case 0b00010000:
                            _selviTecDevice.OnKeyReceived(KeyCode.MouseButtonForward, 1);
                            break;
                        case 0b00100000:
                            _selviTecDevice.OnKeyReceived(KeyCode.MouseButtonDPI, 1);
                            break;
                    }
                }
                else if (DeviceInformation != null && DeviceInformation.Category == ProductCategories.Keyboard)
                {
                    // Keyboards send the key code itself in byte 2, which is cast directly to
                    // KeyCode with no range check.
                    KeyCode keyCode = (KeyCode)buffers[2];
                    _selviTecDevice.OnKeyReceived(keyCode, 1);
                }
            }
        }

        /// <summary>
        /// Builds the key-remap command for the given profiles and layer. Each assignment whose key
        /// resolves through ParseSourceKeyCode becomes one definition by its type: keyboard
        /// function, mouse function, multimedia or disable. Macro and Windows-shortcut assignments
        /// are skipped here and handled by CreateMacroAssignCMD. DeviceInformation must already be
        /// set.
        /// </summary>
        internal UniversalCMDBase CreateKeyAssignCMD(IList<int> applyProfiles, List<Model.KeyAssignment> assignments, byte switchLayer)
        {
            List<KeyDefinitionBase> allKeysDefinition = new List<KeyDefinitionBase>();

            foreach (var assignment in assignments)
            {
                // A null trigger means the key has no device equivalent for this product category,
                // so the assignment is skipped.
                PhysicalTrigger sourceKeyCode = ParseSourceKeyCode(assignment.Key);
                if (sourceKeyCode != null)
                {
                    if (assignment.AssignmentType == Model.AssignmentType.KeyboardFunction)
                    {
                        // The model's keyboard function value is cast directly to the device's
                        // KeyboardKeyCodes.
                        KeyboardDefinition keyboardDefinition = new KeyboardDefinition(sourceKeyCode, (KeyboardKeyCodes)assignment.KeyboardFunction);
                        allKeysDefinition.Add(keyboardDefinition);
                    }
                    else if (assignment.AssignmentType == Model.AssignmentType.MouseFunction)
                    {
                        // The mouse and multimedia parsers return null for functions with no
                        // device mapping; those assignments are dropped rather than sent.
                        KeyDefinitionBase mouseDefinition = ParseMouseFunction(assignment, sourceKeyCode);
                        if (mouseDefinition != null)
                        {
                            allKeysDefinition.Add(mouseDefinition);
                        }
                    }
                    else if (assignment.AssignmentType == Model.AssignmentType.Multimedia)
                    {
                        KeyDefinitionBase mutimediaDefinition = ParseMultimediaFunction(assignment, sourceKeyCode);
                        if (mutimediaDefinition != null)
                        {
                            allKeysDefinition.Add(mutimediaDefinition);
                        }
                    }
                    else if (assignment.AssignmentType == Model.AssignmentType.Disabled)
                    {
                        // A disabled key becomes an extra definition carrying
                        // ExtraKeyCodes.Disable for its trigger.
                        ExtraDefinition disableDefinition = new ExtraDefinition(sourceKeyCode, ExtraKeyCodes.Disable);
                        allKeysDefinition.Add(disableDefinition);
                    }
                }
            }

            // ApplyProfiles, SwitchLayer and the collected definitions are carried unchanged into
            // the command.
            KeyAssignPayload keyAssignCMDBase = new KeyAssignPayload
            {
                ApplyProfiles = applyProfiles,
                AllKeysDefinition = allKeysDefinition,
                SwitchLayer = switchLayer
            };

            // With no usable definitions, for example when every assignment is a macro or maps to
            // null, a reset command for the same profiles is returned instead of an empty
            // assignment.
            if (keyAssignCMDBase.AllKeysDefinition.Count == 0)
                return new ResetKeyAssignmentCMD(applyProfiles, true);
            return new KeyAssignmentCMD(keyAssignCMDBase);
        }

        /// <summary>
        /// Builds the macro command for the given profiles and layer. Windows-shortcut assignments
        /// become built-in macro groups, and Macro assignments are looked up by MacroID in macros
        /// and converted. Other assignment types, shortcuts of type None, unresolved keys and macro
        /// IDs not found in the list are all skipped.
        /// </summary>
        public UniversalCMDBase CreateMacroAssignCMD(IList<int> applyProfiles, List<Model.KeyAssignment> assignments, List<Model.Macro> macros, byte switchLayer)
        {
            // Group IDs run 0, 1, 2 in the order groups are added, counting only assignments that
            // actually produce a group. groupId is a byte, so after 255 it wraps back to 0.
            byte groupId = 0x00;

            MacroPayload macroAssignCMDBase = new MacroPayload
            {
                ApplyProfiles = applyProfiles,
                SwitchLayer = switchLayer,
                AllMacroGroups = new List<Models.MacroGroup>()
            };

            foreach (var assignment in assignments)
            {
                PhysicalTrigger sourceKeyCode = ParseSourceKeyCode(assignment.Key);
                if (sourceKeyCode != null)
                {
                    // A Windows-shortcut assignment with shortcut None produces no group and uses
                    // up no group ID.
                    if (assignment.AssignmentType == Model.AssignmentType.WindowsShortcut && assignment.WindowsShortcut != Model.WindowsShortcutType.None)
                    {
                        var macroGroup = ParseWindowShortcut(assignment.WindowsShortcut, groupId, sourceKeyCode);
                        macroAssignCMDBase.AllMacroGroups.Add(macroGroup);
                        groupId++;
                    }
                    else if (assignment.AssignmentType == Model.AssignmentType.Macro)
                    {
                        // If several macros share an ID, the first one in the list is used.
                        var macro = macros.FirstOrDefault(x => x.ID == assignment.MacroID);
                        if (macro != null)
                        {
                            var macroGroup = ParseMarcoGroup(macro, groupId, sourceKeyCode);
                            macroAssignCMDBase.AllMacroGroups.Add(macroGroup);
                            groupId++;
                        }
                    }
                }
            }

            // When no groups were produced, a reset for these profiles is returned instead.
            if (macroAssignCMDBase.AllMacroGroups.Count == 0)
                return new ResetMacroAssignmentCMD(applyProfiles, true);
            return new MacroAssignmentCMD(macroAssignCMDBase);
        }

        /// <summary>
        /// Maps a model key to a device trigger according to the cached product category. Keyboards
        /// accept any key through a direct cast to KeyboardKeyCodes, while mice accept only the six
        /// mouse buttons. Any other key or category returns null, and the caller then skips the
        /// assignment. DeviceInformation is read without a null check, so it must already be set.
        /// </summary>
        private PhysicalTrigger ParseSourceKeyCode(KeyCode key)
        {
            if (DeviceInformation.Category == ProductCategories.Keyboard)
            {
                return new PhysicalTrigger((KeyboardKeyCodes)key);
            }

            if (DeviceInformation.Category == ProductCategories.Mouse)
            {
                if (key == KeyCode.MouseButtonLeft)
                {
                    return new PhysicalTrigger(MouseKeyCodes.LeftButton);
                }

                if (key == KeyCode.MouseButtonRight)
                {
                    return new PhysicalTrigger(MouseKeyCodes.RightButton);
                }

                if (key == KeyCode.MouseButtonMiddle)
                {
                    return new PhysicalTrigger(MouseKeyCodes.MiddleButton);
                }

                if (key == KeyCode.MouseButtonBack)
                {
                    return new PhysicalTrigger(MouseKeyCodes.BackButton);
                }

                if (key == KeyCode.MouseButtonForward)
                {
                    return new PhysicalTrigger(MouseKeyCodes.ForwardButton);
                }

                if (key == KeyCode.MouseButtonDPI)
                {
                    return new PhysicalTrigger(MouseKeyCodes.DpiButton);
                }
            }

            return null;
        }

        /// <summary>
        /// Only the seven volume and media-transport functions map to consumer codes. Every other
        /// value, including None and the listed mic, web and built-in functions, returns null, so
        /// the assignment is dropped.
        /// </summary>
        private KeyDefinitionBase ParseMultimediaFunction(Model.KeyAssignment keyAssignment, PhysicalTrigger sourceKeyCode)
        {
            switch (keyAssignment.Multimedia)
            {
                case Model.MultimediaType.VolumeUp:
                    return new ConsumerDefinition(sourceKeyCode, ConsumerKeyCodes.VolumeAdd);
                case Model.MultimediaType.VolumeDown:
                    return new ConsumerDefinition(sourceKeyCode, ConsumerKeyCodes.VolumeSub);
                case Model.MultimediaType.MuteVolume:
                    return new ConsumerDefinition(sourceKeyCode, ConsumerKeyCodes.VolumeMute);
                case Model.MultimediaType.PlayPause:
                    return new ConsumerDefinition(sourceKeyCode, ConsumerKeyCodes.MediaPlay);
                case Model.MultimediaType.NextTrack:
                    return new ConsumerDefinition(sourceKeyCode, ConsumerKeyCodes.MediaNext);
                case Model.MultimediaType.PreviousTrack:
                    return new ConsumerDefinition(sourceKeyCode, ConsumerKeyCodes.MediaPrev);
                case Model.MultimediaType.Stop:
                    return new ConsumerDefinition(sourceKeyCode, ConsumerKeyCodes.MediaStop);
                case Model.MultimediaType.None:
                case Model.MultimediaType.MicVolumeUp:
                case Model.MultimediaType.MuteMic:
                case Model.MultimediaType.MuteAll:
                case Model.MultimediaType.Mail:
                case Model.MultimediaType.MyComputer:
                case Model.MultimediaType.WebBrowser:
                case Model.MultimediaType.WWWSearch:
                case Model.MultimediaType.WWWHome:
                case Model.MultimediaType.WWWBack:
                case Model.MultimediaType.WWWForward:
                case Model.MultimediaType.WWWStop:
                case Model.MultimediaType.WWWRefresh:
                case Model.MultimediaType.WWWFavorites:
                case Model.MultimediaType.BuiltinSidetoneToggle:
                case Model.MultimediaType.BuiltinGameMixer:
                case Model.MultimediaType.BuiltinChatMixer:
                case Model.MultimediaType.BuiltinMicMuteToggle:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Button functions become single-click mouse definitions, and DPI functions become extra
        /// definitions. Scroll up and scroll down both use the Wheel section and differ only in the
        /// button value passed: LeftButton for up, and 0xFF cast to MouseKeyCodes for down. None
        /// and unknown values return null.
        /// </summary>
        private KeyDefinitionBase ParseMouseFunction(Model.KeyAssignment keyAssignment, PhysicalTrigger sourceKeyCode)
        {
            switch (keyAssignment.MouseFunction)
            {
                case Model.MouseFunctionType.Left:
                    return new MouseDefinition(sourceKeyCode, MouseKeyCodes.LeftButton, MouseSection.SingleClick);
                case Model.MouseFunctionType.Right:
                    return new MouseDefinition(sourceKeyCode, MouseKeyCodes.RightButton, MouseSection.SingleClick);
                case Model.MouseFunctionType.Middle:
                    return new MouseDefinition(sourceKeyCode, MouseKeyCodes.MiddleButton, MouseSection.SingleClick);
                case Model.MouseFunctionType.Previous:
                    return new MouseDefinition(sourceKeyCode, MouseKeyCodes.BackButton, MouseSection.SingleClick);
                case Model.MouseFunctionType.Forward:
                    return new MouseDefinition(sourceKeyCode, MouseKeyCodes.ForwardButton, MouseSection.SingleClick);
                case Model.MouseFunctionType.DPI:
                    // The plain DPI function maps to cycling DPI upward; DPIIncrease and
                    // DPIDecrease map to separate add and subtract codes.
                    return new ExtraDefinition(sourceKeyCode, ExtraKeyCodes.DpiCycleUp);
                case Model.MouseFunctionType.ScrollUp:
                    return new MouseDefinition(sourceKeyCode, MouseKeyCodes.LeftButton, MouseSection.Wheel);
                case Model.MouseFunctionType.ScrollDown:
                    return new MouseDefinition(sourceKeyCode, (MouseKeyCodes)0xFF, MouseSection.Wheel);
                case Model.MouseFunctionType.DPIIncrease:
                    return new ExtraDefinition(sourceKeyCode, ExtraKeyCodes.DpiAdd);
                case Model.MouseFunctionType.DPIDecrease:
                    return new ExtraDefinition(sourceKeyCode, ExtraKeyCodes.DpiSub);
                default:
                case Model.MouseFunctionType.None:
                    return null;
            }
        }

        /// <summary>
        /// Builds a fixed macro group for a Windows shortcut, played once with a repeat count of 1.
        /// Each shortcut presses its keys in order and then releases them in the same order, every
        /// step using MACRO_PRESSED_DELAY. For example, Copy yields LeftCtrl down, C down, LeftCtrl
        /// up, C up. The first parameter selects which shortcut is built.
        /// </summary>
        public MacroGroup ParseWindowShortcut(Model.WindowsShortcutType launchTaskManager, byte groupId, PhysicalTrigger sourceKeycode)
        {
            var group = new MacroGroup
            {
                GroupID = groupId,
                SourceKeyCode = sourceKeycode,
                PlayAction = PlayActions.PlayOnce,
                RepeatTimes = 0x01,
            };

            switch (launchTaskManager)
            {
                // A three-key combination: LeftCtrl, LeftShift and ESC are pressed and then
                // released in the same order, six actions in all.
                case Model.WindowsShortcutType.LaunchTaskManager:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftShift),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.ESC),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftShift),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.ESC),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                // LeftWin plus X, as four actions.
                case Model.WindowsShortcutType.OpenSystemUtilitySettingMenu:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftWin),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.X),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftWin),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.X),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                // LeftWin plus D.
                case Model.WindowsShortcutType.ShowDesktop:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftWin),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.D),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftWin),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.D),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                // LeftWin plus Tab.
                case Model.WindowsShortcutType.CycleApps:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftWin),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.Tab),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftWin),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.Tab),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                // LeftAlt plus Tab.
                case Model.WindowsShortcutType.SwitchApps:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftAlt),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.Tab),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftAlt),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.Tab),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                // LeftAlt plus F4.
                case Model.WindowsShortcutType.CloseApps:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftAlt),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.F4),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftAlt),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.F4),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                case Model.WindowsShortcutType.Cut:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.X),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.X),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                case Model.WindowsShortcutType.Copy:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.C),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.C),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                case Model.WindowsShortcutType.Paste:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.V),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.V),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                case Model.WindowsShortcutType.Undo:
                    group.AllMacroActions = new List<MacroAction>
                    {
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.Z),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Pressed
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.LeftCtrl),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        },
                        new MacroAction()
                        {
                            DestinationKeyCode = new PhysicalTrigger(KeyboardKeyCodes.Z),
                            DelayTime = MACRO_PRESSED_DELAY,
                            PressAction = PressActions.Released
                        }
                    };
                    break;
                // None, and any value without a case, leaves AllMacroActions unassigned;
                // CreateMacroAssignCMD never passes None.
                case Model.WindowsShortcutType.None:
                    break;
            } 

            return group;
        }

        /// <summary>
        /// Converts a user macro into a device macro group bound to sourceKeyCode. Each item that
        /// ParseDestinationKeyCode can map becomes a press or release action with a delay from
        /// GetDelayInterval. Items that cannot be mapped are skipped, but their index still counts
        /// when the next item's Time is looked up.
        /// </summary>
        public MacroGroup ParseMarcoGroup(Model.Macro macro, byte groupId, PhysicalTrigger sourceKeyCode)
        {
            // PlayTimes is narrowed to a byte to fill RepeatTimes.
            var group = new MacroGroup
            {
                GroupID = groupId,
                PlayAction = ParsePlayAction(macro.PlayMode),
                RepeatTimes = (byte)macro.PlayTimes,
                AllMacroActions = new List<MacroAction>(),
                SourceKeyCode = sourceKeyCode
            };

            // Chooses the delay stored with item currentIndex, from four cases of
            // UseStandardTiming and Expanded. With both set, every item gets StandardTiming. With
            // standard timing only, releases get StandardTiming and presses get
            // MACRO_PRESSED_DELAY. With Expanded only, each item gets its own Time. With neither,
            // presses get MACRO_PRESSED_DELAY and a release takes the next item's Time, so the gap
            // before the next event is stored on the release.
            int GetDelayInterval(int currentIndex, bool isPressed)
            {
                if (macro.UseStandardTiming && macro.Expanded)
                {
                    return macro.StandardTiming;
                }
                else if (macro.UseStandardTiming)
                {
                    if (!isPressed) return macro.StandardTiming;
                    else return MACRO_PRESSED_DELAY;
                }
                else if (macro.Expanded)
                {
                    return Convert.ToInt32(macro.Items[currentIndex].Time);
                }
                else
                {
                    // Example for this case: items press A, release A and press B, with B's Time
                    // being 120. Index 0 is a press and gets 30. Index 1 is a release and takes
                    // 120 from index 2. Index 2 is the last item and gets 30.
                    int delay = MACRO_PRESSED_DELAY;
                    if (currentIndex + 1 < macro.Items.Count)
                    {
                        if (!macro.Items[currentIndex].IsPressed) delay = Convert.ToInt32(macro.Items[currentIndex + 1].Time);
                    }
                    return delay;
                }
            }

            // Once, Repeat and HoldRepeat have direct equivalents. Any other play mode becomes
            // play-multiple, with the count taken from PlayTimes above.
            PlayActions ParsePlayAction(Model.MacroPlayMode playMode)
            {
                switch (playMode)
                {
                    case Model.MacroPlayMode.Once:
                        return PlayActions.PlayOnce;
                    case Model.MacroPlayMode.Repeat:
                        return PlayActions.ToogleContinuously;
                    case Model.MacroPlayMode.HoldRepeat:
                        return PlayActions.WhileKeyPressed;
                    default:
                        return PlayActions.PlayMultiple;
                }
            }

            // Maps one macro item to a device trigger. Keyboard items cast Key directly. Other
            // items are matched on pairs of Action codes: 0x201/0x202 for left, 0x204/0x205 for
            // right, 0x207/0x208 for middle, 0x20B/0x20C for the side buttons, and 0x20A for the
            // wheel. Any other action returns null, and the item is skipped.
            PhysicalTrigger ParseDestinationKeyCode(Model.MacroItem item)
            {
                if (item.Type == Model.MacroType.Keyboard)
                {
                    return new PhysicalTrigger((KeyboardKeyCodes)item.Key);
                }
                else if (item.Action == 0x202 || item.Action == 0x201)
                {
                    return new PhysicalTrigger(MouseKeyCodes.LeftButton);
                }
                else if (item.Action == 0x204 || item.Action == 0x205)
                {
                    return new PhysicalTrigger(MouseKeyCodes.RightButton);
                }
                else if (item.Action == 0x208 || item.Action == 0x207)
                {
                    return new PhysicalTrigger(MouseKeyCodes.MiddleButton);
                }
                else if (item.Action == 0x20B || item.Action == 0x20C)
                {
                    // Bit 0x010000 of Data selects Back when set and Forward when clear.
                    return (item.Data & 0x010000) == 0x010000 ? new PhysicalTrigger(MouseKeyCodes.BackButton) : new PhysicalTrigger(MouseKeyCodes.ForwardButton);
                }
                else if (item.Action == 0x20A)
                {
                    // The high 16 bits of Data, read as a signed value, give the direction. 0x0078
                    // is 120 and scrolls up, while 0xFF88 is -120 and scrolls down. A value of 0
                    // also maps to ScrollDown.
                    short value = (short)((item.Data >> 16) & 0xFFFF);
                    return value > 0 ? new PhysicalTrigger(MouseWheels.ScrollUp) : new PhysicalTrigger(MouseWheels.ScrollDown);
                }
                return null;
            }

            // Items are walked in recorded order, so the actions keep the macro's sequence.
            for(int i = 0; i < macro.Items.Count; i++)
            {
                var macroItem = macro.Items[i];
                PhysicalTrigger destinationKeyCode = ParseDestinationKeyCode(macroItem);
                if(destinationKeyCode != null)
                {
                    // A wheel step gets an extra pressed action with MACRO_PRESSED_DELAY ahead of
                    // the item's own action, so each wheel item produces two actions.
                    if (destinationKeyCode.IsMouseWheel())
                    {
                        MacroAction macroAction = new MacroAction
                        {
                            PressAction = PressActions.Pressed,
                            DelayTime = MACRO_PRESSED_DELAY,
                            DestinationKeyCode = destinationKeyCode
                        };
                        group.AllMacroActions.Add(macroAction);
                    }

                    // Press or release follows the item's IsPressed flag. The delay uses the
                    // item's index i in macro.Items, not its position in AllMacroActions.
                    var action = new MacroAction
                    {
                        PressAction = macroItem.IsPressed ? PressActions.Pressed : PressActions.Released,
                        DelayTime = GetDelayInterval(i, macroItem.IsPressed),
                        DestinationKeyCode = destinationKeyCode
                    };

                    group.AllMacroActions.Add(action);
                }
            }

            return group;
        }

        /// <summary>
        /// True only when both watchers have been created; it says nothing about whether they are
        /// running.
        /// </summary>
        internal bool IsCreatedWatchers()
        {
            return IsCreatedBatteryWatcher() && IsCreatedConnectionWatcher();
        }

        internal bool IsCreatedBatteryWatcher()
        {
            return _batteryWatcher != null;
        }

        internal bool IsCreatedConnectionWatcher()
        {
            return _connectionWatcher != null;
        }

        /// <summary>
        /// Creates both watchers; each assignment replaces any watcher already held in that field.
        /// </summary>
        internal void CreateWatchers(int batteryPeriod, int connectionPeriod)
        {
            CreateBatteryWatcher(batteryPeriod);
            CreateConnectionWatcher(connectionPeriod);
        }

        internal void CreateBatteryWatcher(int batteryPeriod)
        {
            // Each tick calls GetBatteryInfo. The device must implement IUniversalWireless,
            // because otherwise the as cast yields null and building the delegate from null
            // throws.
            _batteryWatcher = new Watcher(batteryPeriod, (_selviTecDevice as IUniversalWireless).GetBatteryInfo);
        }

        internal void CreateConnectionWatcher(int connectionPeriod)
        {
            // Follows the same pattern as the battery watcher, polling GetConnectionStatus.
            _connectionWatcher = new Watcher(connectionPeriod, (_selviTecDevice as IUniversalWireless).GetConnectionStatus);
        }

        /// <summary>
        /// Start and Stop check IsRunning first, so repeated calls do not start or stop a watcher
        /// twice; the watcher must already exist.
        /// </summary>
        internal void StartBatteryWatcher()
        {
            if (!_batteryWatcher.IsRunning)
            {
                _batteryWatcher.Start();
            }
        }

        internal void StartConnectionWatcher()
        {
            if (!_connectionWatcher.IsRunning)
            {
                _connectionWatcher.Start();
            }
        }

        internal void StopBatteryWatcher()
        {
            if (_batteryWatcher.IsRunning)
            {
                _batteryWatcher.Stop();
            }
        }

        internal void StopConnectionWatcher()
        {
            if (_connectionWatcher.IsRunning)
            {
                _connectionWatcher.Stop();
            }
        }

        /// <summary>
        /// Applies sleep and wake transitions for wireless devices; devices that do not implement
        /// IUniversalWireless are ignored. A wired interface always clears Sleeping and returns.
        /// Otherwise work happens only when Sleeping differs from disconnected, and Sleeping is set
        /// to disconnected at the end.
        /// </summary>
        private void WirelessDeviceHandler(bool disconnected)
        {
            if (_selviTecDevice is IUniversalWireless universalWireless)
            {
                // A wired link never counts as sleeping, whatever the flag held before.
                if (universalWireless.CurrentInterface == ConnectionInterface.Wired)
                {
                    _selviTecDevice.Sleeping = false;
                    return;
                }

                if (_selviTecDevice.Sleeping != disconnected)
                {
                    // Waking up: re-read device information, issue BATTERY_QUERY_TIMES battery
                    // queries in a row, reapply basic settings, restart the effect engine if it is
                    // stopped, and start both watchers. Both watchers must have been created,
                    // since the Start methods read them without a null check.
                    if (_selviTecDevice.Sleeping && !disconnected)
                    {
                        (_selviTecDevice as IUniversalWireless).GetDeviceInfo();
                        for (int i = 0; i < BATTERY_QUERY_TIMES; i++)
                            (_selviTecDevice as IUniversalWireless).GetBatteryInfo();
                        _selviTecDevice.ApplyBasicSettings();

                        // The engine is started only if it is not already running.
                        if (!_selviTecDevice.Engine.IsRunning)
                        {
                            _selviTecDevice.StartEffectEngine();
                        }

                        StartBatteryWatcher();
                        StartConnectionWatcher();
                    }
                    else if (!_selviTecDevice.Sleeping & disconnected)
                    {
                        if (_selviTecDevice.Engine.IsRunning)
                        {
                            _selviTecDevice.StopEffectEngine();
                        }
                        StopBatteryWatcher();
                    }
                    // Set last, so both branches above test the previous Sleeping value.
                    _selviTecDevice.Sleeping = disconnected;
                }
            }
        }

        /// <summary>
        /// Validates the threshold against the inclusive range 5 to 25 and throws for anything
        /// outside it before any state changes. On success the callback runs first and the new
        /// threshold is stored afterwards, so the callback still sees the old LowBatteryThreshold.
        /// </summary>
        public void ApplyLowBatteryThreshold(int threshold, Action setBatteryStatus)
        {
            if (threshold < LOWBATTERYTHRESHOLDMIN || threshold > LOWBATTERYTHRESHOLDMAX)
            {
                throw new ArgumentOutOfRangeException("Low battery thrshold was not set in proper range.");
            }
            setBatteryStatus?.Invoke();

            _selviTecDevice.LowBatteryThreshold = threshold;
        }
    }
}
