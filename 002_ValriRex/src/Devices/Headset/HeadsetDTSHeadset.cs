/*
 * Drives a headset's DTS audio processing through the DTS APO COM library. It checks that the DTS
 * driver packages are present, binds to the DTS endpoint of the first render audio device, and
 * then reads or changes operating modes and their named controls: spatial sound, stereo and room
 * type, and graphic-EQ enable and band gains. Commands arrive through HandleAPOCommand, which for
 * Initialize waits for a render device to appear and then runs every command on the main form's
 * thread. Initialize must succeed first, because the setters and getters return false or do
 * nothing while the bound endpoint is null. Deinitialize releases that endpoint again. Many
 * endpoint accesses lock on the instance, and the SFX and MFX band setters share one cache of the
 * last gains written.
 */
using DTS_APO_ControllerLib;
using Microsoft.Win32;
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Devices.Headset.DTS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
namespace ValriRex.Devices.Headset
{
    //Headset implementation which uses DTS APO drivers.
    public abstract class HeadsetDTSHeadset<T1, T2> : SelviTecHeadsetDevice<T1, T2>
        where T1 : HXCommandBase
        where T2 : T1
    {
        /// <summary>
        /// Its only use here is releasing the DTS system object in UnbindAPO.
        /// </summary>
        COMFactory _comFactory = new COMFactory();

        /// <summary>
        /// Created and initialised in BindAPO; the endpoint enumerator is obtained from it.
        /// </summary>
        IDTSAPOSystem _dtsApo;
        /// <summary>
        /// The endpoint that the operating-mode and control methods work on. It is null until
        /// BindAPO succeeds and again after UnbindAPO, and the methods that use it check for null
        /// first and then return false or do nothing.
        /// </summary>
        IDTSEndpointInfo _endpoint1;
        /// <summary>
        /// This and the next field are exposed to subclasses through EndpointInfo2 and
        /// EndpointInfo3, and are released and cleared in UnbindAPO.
        /// </summary>
        IDTSEndpointInfo2 _endpoint2;
        IDTSEndpointInfo3 _endpoint3;

        /// <summary>
        /// Cache of the last band gains written by SetSFXGEQBands or SetMFXGEQBands, indexed by
        /// band number. Both methods share it, and only the first 10 slots are reachable because
        /// both reject arrays longer than 10.
        /// </summary>
        float[] _gains = new float[20];

        public HeadsetDTSHeadset()
        {
            // Filling the cache with -10000 means that on the first band update, every band whose
            // requested gain is not -10000 compares as changed and is written.
            for (int i = 0; i < _gains.Length; i++) _gains[i] = -10000f;
        }

        public override void PreStop()
        { 

            base.PreStop();
        }


        /// <summary>
        /// Exposes the bound endpoint to subclasses; null when not bound.
        /// </summary>
        protected IDTSEndpointInfo EndpointInfo1 => _endpoint1;

        protected IDTSEndpointInfo2 EndpointInfo2 => _endpoint2;

        protected IDTSEndpointInfo3 EndpointInfo3 => _endpoint3;

        //Returns list of files needed to install
        public override List<string> CheckDrivers()
        {
            // Collects the three DTS driver packages shipped in the install folder's
            // Assets\Native\AudioDTS directory and passes them to the base CheckDrivers overload.
            // BindAPO treats a non-empty result as drivers still to install.
            List<DriverInfo> requiredDrivers = new List<DriverInfo>();
            string appDataPath = Utils.InstalledLocation;
            AddDriverInfo(requiredDrivers, Path.Combine(appDataPath, @"Assets\Native\AudioDTS\dtshpxv2_selvitec_ext.inf"));
            AddDriverInfo(requiredDrivers, Path.Combine(appDataPath, @"Assets\Native\AudioDTS\dtshpxv2apo4xservice.inf"));
            AddDriverInfo(requiredDrivers, Path.Combine(appDataPath, @"Assets\Native\AudioDTS\dtsapo4xhpxv2x64.inf"));
            return CheckDrivers(requiredDrivers);
        }
        /// <summary>
        /// Always true, marking this device as one that requires the DTS APO.
        /// </summary>
        internal override bool NeedDTSAPO
        {
            get { return true; }
        }
        /// <summary>
        /// Reports whether the render endpoint's FxProperties registry entries show the DTS effects
        /// registered. The id is cut to everything from its last '{' onward and lowercased, which
        /// forms the MMDevices key path read in the 64-bit view of HKLM.
        /// </summary>
        private bool CheckDTSStatus(string endpointId)
        {
            try
            {
                var pos = endpointId.LastIndexOf('{');
                // An id without '{' has no braced endpoint part, so the check fails at once.
                if (pos < 0)
                {
                    return false;
                }

                endpointId = endpointId.Substring(pos).ToLowerInvariant();

                using (var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey k = rootKey.OpenSubKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render\{endpointId}\FxProperties", false))
                    {
                        // If the key does not exist, OpenSubKey returns null and this line throws;
                        // the catch below logs it and the method returns false.
                        var subKeys = k.GetSubKeyNames();

                        var disabledFx = k.GetValue("{d04e05a6-594b-4fb6-a80d-01af5eed7d1d},13") as string[];
                        var flags = k.GetValue("{d3993a3f-99c2-4402-b5ec-a92a0367664b},5") as string[];

                        // Every condition must hold. The first value must be a string array
                        // containing the listed GUID at least once, and the second must be a
                        // string array of exactly six entries. Then each of the five listed
                        // subkeys must appear exactly once, compared case-insensitively. Any other
                        // outcome, including values of another type (which `as` turns into null),
                        // returns false.
                        if (disabledFx != null && disabledFx.Count(o => string.Equals(o, "{8B778F49-83A0-4EE9-896A-ED52903EDF1F}", StringComparison.InvariantCultureIgnoreCase)) >= 1
                            && flags != null && flags.Length == 6)
                        {
                            if (subKeys.Count(o => string.Equals(o, "{0CC8F6D7-FA5E-448B-AA61-01227B03E43F}", StringComparison.InvariantCultureIgnoreCase)) == 1)
                            {
                                if (subKeys.Count(o => string.Equals(o, "{13C6D2E0-9A3D-4808-BD0B-1F50AAD83D99}", StringComparison.InvariantCultureIgnoreCase)) == 1)
                                {
                                    if (subKeys.Count(o => string.Equals(o, "{13CBF472-DD1D-4055-A74D-6055827B3D91}", StringComparison.InvariantCultureIgnoreCase)) == 1)
                                    {
                                        if (subKeys.Count(o => string.Equals(o, "{20AF49E8-939F-4843-9C6B-1DCCD83B11DC}", StringComparison.InvariantCultureIgnoreCase)) == 1)
                                        {
                                            if (subKeys.Count(o => string.Equals(o, "{B970A8EF-5733-434D-B624-770402E2500B}", StringComparison.InvariantCultureIgnoreCase)) == 1)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e);
            }
            return false;
        }
        /// <summary>
        /// Returns true only when the drivers are installed, the COM system object is created and
        /// initialised, and an endpoint is found; each failure returns false. deviceId is only
        /// checked for null or empty, and the endpoint is looked up from the first render device in
        /// AudioDevices.
        /// </summary>
        protected bool BindAPO(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return false;
            }
            // A null list from CheckDrivers makes this comparison false, so it counts as nothing
            // to install; one or more entries blocks binding.
            var needInstallDriver = CheckDrivers()?.Count > 0;

            Logger.WriteLine($"NeedInstallDriver {needInstallDriver} on {this.Model}");

            if (needInstallDriver)
            {
                // Marks the device as lacking drivers so the rest of the program can react before
                // binding is refused.
                DriverInstallationState = DriverInstallationState.NotInstalled;
                Logger.WriteLine($"DTS APO driver for {this.Model} is not installed!");
                return false;
            }

            string soundEndpointId = string.Empty;
            // AudioDevices is locked while it is read, as in HandleAPOCommand. With no render
            // device the id stays null and is still passed to GetEndpointFromDevice below.
            lock (AudioDevices)
            {
                soundEndpointId = AudioDevices.FirstOrDefault(o => o.DataFlow == AudioDeviceDataFlow.Render)?.Id;
            }

            try
            {
                // Creates the COM object through its coclass. A creation failure throws and is
                // reported as false. A null result is logged, and the method then falls through to
                // return false.
                _dtsApo = new DTSAPOSystem();
                if (_dtsApo == null)
                {
                    Logger.WriteLine("Failed to instantiate DTSAPOSystem");

                }
            }
            catch (Exception)
            {
                Logger.WriteLine("Failed to instantiate DTSAPOSystem");
                return false;
            }

            if (_dtsApo != null)
            {
                try
                {
                    // The system is initialised before its endpoints are enumerated; an exception
                    // from any of these calls is logged and returns false.
                    _dtsApo.InitializeSystem(null);
                    var enumerator = _dtsApo.EnumerateDTSEndpoints();
                    // Binding sets only _endpoint1; a null result is logged and the method falls
                    // through to return false.
                    _endpoint1 = enumerator.GetEndpointFromDevice(soundEndpointId);
                    if (_endpoint1 != null)
                    {
                        Logger.WriteLine("Initialize DTS APO:" + _endpoint1.FriendlyName);
                        return true;
                    }
                    else
                    {
                        Logger.WriteLine("Failed to initialize DTS APO " + soundEndpointId);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine("Failed to initialize DTS APO " + soundEndpointId);
                    Logger.WriteLine(e);
                    return false;
                }
            }
            return false;
        }
        public override void ChangeEQStatus(bool enabled)
        {


            base.ChangeEQStatus(enabled);

        }
        /// <summary>
        /// Releases each endpoint COM reference and nulls its field, so later calls find no
        /// endpoint and return early. The system object is then passed to the factory for release.
        /// </summary>
        protected void UnbindAPO()
        {
            if (_endpoint1 != null)
            {
                Marshal.ReleaseComObject(_endpoint1);
                _endpoint1 = null;
            }

            if (_endpoint2 != null)
            {
                Marshal.ReleaseComObject(_endpoint2);
                _endpoint2 = null;
            }
            if (_endpoint3 != null)
            {
                Marshal.ReleaseComObject(_endpoint3);
                _endpoint3 = null;
            }

            _comFactory?.ReleaseInstance(_dtsApo);
        }

        /// <summary>
        /// Runs on the main form thread through the Initialize command. On bind failure the device
        /// is still reported as updated, so listeners see the unbound state. On success
        /// DriverActivated is set, and the EQ and spatial state are read back from the current
        /// operating mode before notifying.
        /// </summary>
        protected virtual void InitDTSAPO()
        {
            if (!BindAPO(DeviceID))
            {
                SelviTecCenter.Center.OnDeviceUpdated(this);
                return;
            }
            DriverActivated = true;
            //Prefetch Status
            EQEnabled = GetSFXGEQEnabled();
            SpatialEnabled = GetSpatialEnabled();
            SelviTecCenter.Center.OnDeviceUpdated(this);
        }
        /// <summary>
        /// Dispatches one command. info must be a bool for the two enable commands and an int[] for
        /// UpdateEQ, or the cast throws. Initialize and Deinitialize ignore info, and any other
        /// command value does nothing.
        /// </summary>
        private void ExecuteAPOCommandOnMainThread(DTSAPOCommand action, object info)
        {
            switch (action)
            {
                case DTSAPOCommand.Initialize:
                    InitDTSAPO();
                    break;
                case DTSAPOCommand.EnableSurroundSound:
                    // Surround sound is applied by switching the operating mode, not by the
                    // spatial flag; see SetAPOEnabled.
                    SetAPOEnabled((bool)info);
                    break;
                case DTSAPOCommand.EnableEQ:
                    SetSFXGEQEnabled((bool)info);
                    break;
                case DTSAPOCommand.UpdateEQ:
                    {
                        SetSFXGEQBands((int[])info);
                        break;
                    }
                case DTSAPOCommand.Deinitialize:
                    UnbindAPO();
                    break;
            }
        }
        /// <summary>
        /// Entry point for DTS commands from any thread. For Initialize it first polls AudioDevices
        /// for a render device up to 10 times, 500 ms apart, so for at most about 5 seconds. It
        /// waits a further second if one appeared, and dispatches the command even if none did.
        /// </summary>
        protected void HandleAPOCommand(DTSAPOCommand action, object info)
        {
            if (action == DTSAPOCommand.Initialize)
            {
                bool available = false;
                for (int i = 0; i < 10; i++)
                {

                    lock (AudioDevices)
                    {
                        available = AudioDevices.Count(o => o.DataFlow == AudioDeviceDataFlow.Render) > 0;
                    }

                    if (available)
                    {
                        break;
                    }

                    // Example: a device present on the third check means two sleeps (1 s) plus the
                    // 1 s wait below.
                    Thread.Sleep(500);
                }
                if (available)
                {
                    Thread.Sleep(1000);
                }
            }

            Action a = new Action(() =>
             {

                 ExecuteAPOCommandOnMainThread(action, info);

             });

            // Control.Invoke runs the action on the form's UI thread and blocks the calling thread
            // until it finishes; when there is no current form the command is not run.
            MainForm.CurrentForm?.Invoke(a);
        }

        //Enable Surround Sound
        protected bool GetSpatialEnabled()
        {
            bool enabled = false;
            lock (this)
            {
                if (_endpoint1 == null)
                {
                    return false;
                }
                try
                {
                    enabled = _endpoint1.OpMode.SpatialEnable == 1;
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e);
                    return false;
                }
            }
            return enabled;
        }
        //Enable Surround Sound
        protected bool SetSpatialEnabled(bool enabled)
        {
            bool cha = false;
            lock (this)
            {
                if (_endpoint1 == null)
                {
                    return false;
                }
                Logger.WriteLine($"SetSpatialEnabled {enabled}");
                try
                {
                    _endpoint1.OpMode.SpatialEnable = (enabled ? 1 : 0);
                    cha = true;
                }
                catch (Exception e1)
                {
                    Logger.WriteLine(e1);
                    return false;
                }
            }
            return cha;
        }
        //Enable Surround Sound for all modes
        protected bool SetAllSpatialEnabled(bool enabled)
        {
            bool cha = false;
            lock (this)
            {
                if (_endpoint1 == null)
                {
                    return false;
                }
                Logger.WriteLine($"SetAllSpatialEnabled {enabled}");

                try
                {
                    var operatingMode = _endpoint1.GetOpModeEnumerator();
                    while (true)
                    {
                        var mode = operatingMode.Next();
                        if (mode == null)
                        {
                            break;
                        }
                        mode.SpatialEnable = (enabled ? 1 : 0);
                        cha = true;
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e);
                    return false;
                }
            }

            return cha;
        }


        /// <summary>
        /// Turning surround on switches to the first mode whose name contains "Game2". Turning it
        /// off switches to one containing "Game1" and, unless EQEnabled is set, turns processing
        /// off for that mode. The EQ setters keep the mirrored rule with SurroundSound, so
        /// processing goes off only when both are off. The off branch returns true even if the mode
        /// switch failed.
        /// </summary>
        protected bool SetAPOEnabled(bool enabled)
        {
            if (_endpoint1 == null)
            {
                return false;
            }
            if (enabled)
            {
                return SetCurrentOperationMode("Game2");
            }
            else
            {
                SetCurrentOperationMode("Game1");
                if (!EQEnabled)
                {
                    _endpoint1.OpMode.APOEnable = 0;
                    Logger.WriteLine($"Turn APO Off");
                }
                return true;
            }

        }
        /// <summary>
        /// Searches the modes for the first whose name contains name, ignoring case; for example
        /// "Game2" matches any mode name with that text in it. Before making the mode current, it
        /// turns off automatic content mode and turns processing on, then sleeps 10 ms. Returns
        /// false if no name matches or a COM call throws.
        /// </summary>
        protected bool SetCurrentOperationMode(string name)
        {
            bool ret = false;
            lock (this)
            {
                if (_endpoint1 == null)
                {
                    return ret;
                }
                try
                {
                    var cur = _endpoint1.OpMode.Name;
                    DTSOperatingMode opMode = null;

                    var operatingMode = _endpoint1.GetOpModeEnumerator();

                    //find filtered operating mode
                    do
                    {
                        opMode = operatingMode.Next();
                        if (opMode == null)
                        {
                            break;
                        }
                        cur = opMode.Name;
                    }
                    while (cur.IndexOf(name, StringComparison.InvariantCultureIgnoreCase) <= -1);


                    // opMode is null here only when the enumerator ran out without a match, and
                    // then nothing is changed.
                    if (opMode != null)
                    {

                        Logger.WriteLine("SetCurrentOperationMode " + cur);
                        if (opMode.AutoContentModeEnable != 0)
                        {
                            opMode.AutoContentModeEnable = 0;
                        }
                        if (opMode.APOEnable != 1)
                        {
                            opMode.APOEnable = 1;
                        }
                        _endpoint1.OpMode = opMode;
                        Thread.Sleep(10);
                        ret = true;
                    }

                }
                catch (Exception e1)
                {
                    Logger.WriteLine(e1);
                }


            }
            return ret;
        }
        /// <summary>
        /// Same enumeration pattern as SetAllSpatialEnabled, applied to the processing enable flag
        /// of every mode.
        /// </summary>
        protected bool SetAllAPOEnabled(bool enabled)
        {
            bool cha = false;
            lock (this)
            {
                if (_endpoint1 == null)
                {
                    return false;
                }
                Logger.WriteLine($"SetAllAPOEnabled {enabled}");

                try
                {
                    var operatingMode = _endpoint1.GetOpModeEnumerator();

                    while (true)
                    {
                        var mode = operatingMode.Next();
                        if (mode == null)
                        {
                            break;
                        }

                        mode.APOEnable = enabled ? 1 : 0;
                        cha = true;
                    }

                }
                catch (Exception e1)
                {
                    Logger.WriteLine(e1);

                    return false;
                }
            }
            return cha;
        }
        /// <summary>
        /// Restores defaults on the current operating mode only; RestoreAllDTSDefaults does it for
        /// every mode.
        /// </summary>
        protected bool RestoreDTSDefaults()
        {
            bool cha = false;
            lock (this)
            {
                Logger.WriteLine("RestoreDTSDefaults");

                if (_endpoint1 == null)
                {
                    return false;
                }
                try
                {
                    _endpoint1.OpMode.RestoreDefaults();
                    cha = true;
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e);
                    return false;
                }
            }
            return cha;
        }

        protected bool RestoreAllDTSDefaults()
        {
            bool cha = false;
            lock (this)
            {
                Logger.WriteLine("RestoreAllDTSDefaults");
                if (_endpoint1 == null)
                {
                    return false;
                }
                try
                {
                    var operatingMode = _endpoint1.GetOpModeEnumerator();

                    while (true)
                    {
                        var mode = operatingMode.Next();
                        if (mode == null)
                        {
                            break;
                        }
                        // A throw on any mode stops the walk and returns false, with the earlier
                        // modes already restored.
                        mode.RestoreDefaults();
                        cha = true;
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e);
                    return false;
                }
            }
            return cha;
        }

        /// <summary>
        /// Selects the DSP configuration when enabled and the None configuration otherwise, writing
        /// only when it differs from the current one. Errors are swallowed with no log and no
        /// result.
        /// </summary>
        protected void SetDSPConfig(bool enabled)
        {
            if (_endpoint1 == null)
            {
                return;
            }
            Logger.WriteLine($"SetDSPConfig {enabled}");
            try
            {
                var config = _endpoint1.GetConfig();
                DTSAPOEndpointConfig disbnableConfig = DTSAPOEndpointConfig.kDTSAPO_EPCfg_None;
                if (enabled)
                {
                    disbnableConfig = DTSAPOEndpointConfig.kDTSAPO_EPCfg_DSP;
                }
                if (config != disbnableConfig)
                {
                    _endpoint1?.SetConfig(disbnableConfig);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Looks up a named control among the current mode's public controls. value is written only
        /// when the control is found, so callers preset it; returns true only on a successful read.
        /// </summary>
        protected bool GetCurrentOperationModeControl(string uts, ref int value)
        {
            bool cha = false;
            lock (this)
            {
                if (_endpoint1 == null)
                {
                    return false;
                }
                try
                {
                    // The public control set is cast to IDTSAPOControlEnumerator2 to look controls
                    // up by name; a failed cast throws and is caught below.
                    var control = (IDTSAPOControlEnumerator2)_endpoint1.OpMode[DTSAPOControlType.kDTSAPO_Cont_Public];
                    if (control != null)
                    {
                        var c = control.GetControlFromName(uts);
                        if (c != null)
                        {
                            value = c.Value;
                            Logger.WriteLine($"GetCurrentOperationModeControl {uts} -< {value}");
                            cha = true;
                        }
                    }
                }
                catch (Exception e1)
                {
                    Logger.WriteLine($"GetCurrentOperationModeControl {uts}: {e1}");

                    return false;
                }
            }
            return cha;
        }
        /// <summary>
        /// Writes a named control on the current mode only, then sleeps 10 ms. Returns false when
        /// the endpoint, control set or control is missing, or when the write throws.
        /// </summary>
        protected bool SetCurrentOperationModeControl(string uts, int value)
        {
            bool cha = false;
            lock (this)
            {
                if (_endpoint1 == null)
                {
                    return false;
                }
                try
                {
                    var control = (IDTSAPOControlEnumerator2)_endpoint1.OpMode[DTSAPOControlType.kDTSAPO_Cont_Public];
                    if (control != null)
                    {
                        var c = control.GetControlFromName(uts);
                        if (c != null)
                        {
                            Logger.WriteLine($"{uts} : {value}");

                            c.Value = value;

                            cha = true;

                            Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception e1)
                {
                    Logger.WriteLine($"{uts}: {e1}");

                    return false;
                }
            }

            return cha;
        }
        /// <summary>
        /// Writes a named control on every operating mode, switching each mode's automatic content
        /// mode off first. A mode lacking the control, or whose write throws, is skipped silently.
        /// Returns true if at least one mode took the value; an error from the enumerator itself
        /// returns false.
        /// </summary>
        protected bool SetAllOperationModeControl(string uts, int value)
        {
            bool cha = false;
            lock (this)
            {
                if (_endpoint1 == null)
                {
                    return false;
                }
                Logger.WriteLine($"{uts} : {value}");
                try
                {
                    var enumerator = _endpoint1.GetOpModeEnumerator();
                    DTSOperatingMode mode = null;
                    while (true)
                    {
                        mode = enumerator.Next();
                        if (mode == null)
                        {
                            break;
                        }
                        mode.AutoContentModeEnable = 0;

                        var control = (IDTSAPOControlEnumerator2)mode[DTSAPOControlType.kDTSAPO_Cont_Public];
                        if (control != null)
                        {
                            try
                            {
                                var c = control.GetControlFromName(uts);
                                if (c != null)
                                {
                                    c.Value = value;
                                    cha = true;
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }

                    }

                }
                catch (Exception e1)
                {
                    Logger.WriteLine(e1);
                    return false;
                }
            }
            return cha;
        }

        //Set Stereo Preference
        protected bool SetStereoPreference(DTSStereoType stereoType)
        {
            // The enum's integer value is written as the control value on every mode.
            var name = $@"Eagle-Stereo Mode";
            return SetAllOperationModeControl(name, (int)stereoType);
        }

        //Set Multi-Channel Room type
        protected bool SetMultiChannelRoom(DTSRoomType roomType)
        {
            // The room type's integer value is written on every mode, like the stereo preference
            // above.
            var name = $@"SFX:Eagle-I3DA Room Index";
            return SetAllOperationModeControl(name, (int)roomType);
        }

        //Enable Equalizer
        protected bool SetEFXGEQEnabled(bool enabled)
        {
            // Affects the current mode only and, unlike the SFX and MFX variants, leaves the
            // processing enable flag alone.
            var name = $@"EFX:Eagle-GEQ Enable";
            return SetCurrentOperationModeControl(name, enabled ? 1 : 0);
        }
        /// <summary>
        /// Sets the MFX EQ control on the current mode, then adjusts processing. It turns
        /// processing on when the EQ is enabled, and off when the EQ is disabled unless
        /// SurroundSound is on. The result is that of the control write, whatever happened to the
        /// processing flag.
        /// </summary>
        protected bool SetMFXGEQEnabled(bool enabled)
        {
            if (_endpoint1 == null)
            {
                return false;
            }
            var name = $@"MFX:Eagle-GEQ Enable";
            var ret = SetCurrentOperationModeControl(name, enabled ? 1 : 0);
            if (enabled)
            {
                // Processing is only written when it is currently off; the early return gives the
                // same result as falling through.
                if (_endpoint1.OpMode.APOEnable == 0)
                {
                    _endpoint1.OpMode.APOEnable = 1;
                    Logger.WriteLine($"Turn APO On");
                    return ret;
                }
            }
            else
            {
                if (!SurroundSound)
                {
                    _endpoint1.OpMode.APOEnable = 0;

                    Logger.WriteLine($"Turn APO Off");
                }
            }
            return ret;
        }
        /// <summary>
        /// ret stays 0 when the control cannot be read, so a failed read counts as disabled.
        /// </summary>
        protected bool GetMFXGEQEnabled()
        {
            var name = $@"MFX:Eagle-GEQ Enable";
            int ret = 0;
            GetCurrentOperationModeControl(name, ref ret);
            return ret == 1;
        }
        /// <summary>
        /// Same as SetMFXGEQEnabled but for the SFX control; this is the variant the EnableEQ
        /// command uses.
        /// </summary>
        protected bool SetSFXGEQEnabled(bool enabled)
        {
            if (_endpoint1 == null)
            {
                return false;
            }
            var name = $@"SFX:Eagle-GEQ Enable";
            var ret = SetCurrentOperationModeControl(name, enabled ? 1 : 0);
            if (enabled)
            {
                if (_endpoint1.OpMode.APOEnable == 0)
                {
                    _endpoint1.OpMode.APOEnable = 1;
                    Logger.WriteLine($"Turn APO On");
                    return ret;
                }
            }
            else
            {
                if (!SurroundSound)
                {
                    _endpoint1.OpMode.APOEnable = 0;

                    Logger.WriteLine($"Turn APO Off");
                }
            }
            return ret;
        }
        protected bool GetSFXGEQEnabled()
        {
            var name = $@"SFX:Eagle-GEQ Enable";
            int ret = 0;
            GetCurrentOperationModeControl(name, ref ret);
            return ret == 1;
        }

        //Set Equalizer bands
        protected bool SetAllEFXGEQBands(int[] gains)
        {
            var name = @"EFX:Eagle-GEQ Band{0} Gain";
            if (gains == null || gains.Length > 10)
            {
                throw new ArgumentException();
            }
            for (int i = 0; i < gains.Length; i++)
            {
                if (!SetAllOperationModeControl(string.Format(name, i), gains[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same as SetAllEFXGEQBands, for the MFX band controls.
        /// </summary>
        protected bool SetAllMFXGEQBands(int[] gains)
        {
            var name = @"MFX:Eagle-GEQ Band{0} Gain";
            if (gains == null || gains.Length > 10)
            {
                throw new ArgumentException();
            }
            for (int i = 0; i < gains.Length; i++)
            {
                if (!SetAllOperationModeControl(string.Format(name, i), gains[i]))
                {
                    return false;
                }
            }
            return true;

        }
        /// <summary>
        /// Does nothing and returns false while EQEnabled is off. Only bands whose value differs
        /// from the shared _gains cache are written, to the current mode only. Each cache entry is
        /// updated before its write, and the first failed write returns false, leaving later bands
        /// unwritten.
        /// </summary>
        protected bool SetMFXGEQBands(int[] gains)
        {
            if (!EQEnabled)
            {
                return false;
            }
            var name = @"MFX:Eagle-GEQ Band{0} Gain";
            if (gains == null || gains.Length > 10)
            {
                throw new ArgumentException();
            }
            for (int i = 0; i < gains.Length; i++)
            {
                if (gains[i] != _gains[i])
                {
                    _gains[i] = gains[i];
                    if (!SetCurrentOperationModeControl(string.Format(name, i), gains[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same as SetMFXGEQBands for the SFX controls, using the same cache; this is the variant
        /// the UpdateEQ command uses. Example: after a call with {0, 2}, a call with {0, 5} writes
        /// only "SFX:Eagle-GEQ Band1 Gain".
        /// </summary>
        protected bool SetSFXGEQBands(int[] gains)
        {
            if (!EQEnabled)
            {
                return false;
            }
            var name = @"SFX:Eagle-GEQ Band{0} Gain";
            if (gains == null || gains.Length > 10)
            {
                throw new ArgumentException();
            }
            for (int i = 0; i < gains.Length; i++)
            {
                if (gains[i] != _gains[i])
                {
                    _gains[i] = gains[i];

                    if (!SetCurrentOperationModeControl(string.Format(name, i), gains[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
