/*
 * Drives firmware updates for a wireless headset and its dongle through the AirohaSDK_2_10_2
 * wrapper, and reports progress to Center.Updater. UpdateFirmware picks a mode, and each mode
 * first polls FindDeviceAndInitAirohaSDK until the SDK initializes for one of the HID patterns. It
 * then looks up the matching FirmwareUpdateInfo and runs UpdateCloud2CoreWireless. That method
 * issues SDK commands in a fixed order and blocks in WaitForSDKResponse, while the SDK callback
 * OnReceivedAirohaSDKResponse pushes results into a shared queue and signals an AutoResetEvent.
 * The lock-guarded _isSdkInitialized flag ties each successful initialization to SafeCloseSdk,
 * which UpdateCloud2CoreWireless calls once its command sequence ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ValriRex.Common;
using ValriRex.Common.AirohaSDK_2_10_2;
using ValriRex.Devices;
using static ValriRex.Devices.SelviTecCenter;

namespace ValriRex.Updaters
{
    /// <summary>
    /// Each instance serves one update run: the SDK is opened and closed once per device stage, so
    /// a call must find and initialize the device again before it transfers firmware.
    /// </summary>
    public class TreadUpdater
    {
        /// <summary>
        /// Deadline in milliseconds (360 s) that WaitForSDKResponse uses when no explicit timeout
        /// is passed.
        /// </summary>
        private const int DefaultResponseTimeout = 360 * 1000;
        /// <summary>
        /// Upper bound for the polling loop in FindDeviceAndInitAirohaSDK; each failed attempt
        /// costs at least one second of sleep.
        /// </summary>
        private const int DefaultFindDeviceTimeout = 1 * 60 * 1000; // 60s
        private const string C2CWTreadHeadsetEMLHidPattern = @"VID_03F0&PID_089F";
        private const string C2CWTreadHeadsetEPWHidPattern = @"VID_03F0&PID_0A9F";

        /// <summary>
        /// Static, so every instance shares one callback; each constructor call replaces it, and
        /// the most recently constructed instance is the one registered with the SDK in
        /// UpdateCloud2CoreWireless.
        /// </summary>
        private static AirohaSDK_2_10_2.SDK_ResultCallback render;

        /// <summary>
        /// Set only after a successful SDK initialize and cleared only in SafeCloseSdk; both writes
        /// happen under _sdkInitGuard.
        /// </summary>
        private bool _isSdkInitialized;
        private string _deviceId;
        private readonly object _sdkInitGuard = new object();
        private AutoResetEvent waitSdkResponseAutoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds terminal SDK results (status, message ID, text) from the callback thread until
        /// WaitForSDKResponse consumes them; progress notifications never go here.
        /// </summary>
        private ConcurrentQueue<Tuple<AirohaSDK_2_10_2.StatusCode, AirohaSDK_2_10_2.MessageID, string>> _sdkResponseQueue =
            new ConcurrentQueue<Tuple<AirohaSDK_2_10_2.StatusCode, AirohaSDK_2_10_2.MessageID, string>>();
        /// <summary>
        /// Maps a HID pattern to the firmware to flash; lookups take the first entry whose pattern
        /// matches the string returned by FindDeviceAndInitAirohaSDK.
        /// </summary>
        private List<Tuple<string, FirmwareUpdateInfo>> _listFirmwareInfos = new List<Tuple<string, FirmwareUpdateInfo>>();

        /// <summary>
        /// Fills the firmware table, headset entries first, and binds the SDK callback to this
        /// instance.
        /// </summary>
        public TreadUpdater(string deviceId)
        {
            _deviceId = deviceId;

            // Headset: C2CW Headset EML
            _listFirmwareInfos.Add(new Tuple<string, FirmwareUpdateInfo>(
                C2CWTreadHeadsetEMLHidPattern, new FirmwareUpdateInfo
                {
                    VID = 0x3F0,
                    PID = 0x89F,
                    FirmwareFileName = @"03F0089F.bin",
                    LatestFirmwareVersion = 12546
                }
            ));

            // Headset: C2CW Headset EPW
            _listFirmwareInfos.Add(new Tuple<string, FirmwareUpdateInfo>(
                C2CWTreadHeadsetEPWHidPattern, new FirmwareUpdateInfo
                {
                    VID = 0x3F0,
                    PID = 0xA9F,
                    FirmwareFileName = @"03F00A9F.bin",
                    LatestFirmwareVersion = 12546
                }
            ));

            // Dongle: Cloud II Core Wireless Dongle
            _listFirmwareInfos.Add(new Tuple<string, FirmwareUpdateInfo>(
                @"HID#VID_03F0&PID_069F&MI_03&Col02", new FirmwareUpdateInfo
                {
                    VID = 0x3F0,
                    PID = 0x69F,
                    FirmwareFileName = @"03F0069F.bin",
                    LatestFirmwareVersion = 0 // Headset LatestFirmwareVersion applied to dongle too.
                }
            ));

            // Rebinds the shared static callback to this instance's handler.
            render = new AirohaSDK_2_10_2.SDK_ResultCallback(OnReceivedAirohaSDKResponse);
        }

        /// <summary>
        /// Update SelviTec Cloud II Core Wireless
        /// </summary>
        /// <param name="updateMode">Update mode</param>
        /// <param name="fwPath">Firmware path</param>
        public bool UpdateFirmware(UpdateMode updateMode, string fwPath)
        {
            // Modes map one-to-one onto the three private flows; any other value returns false
            // without reporting progress.
            switch (updateMode)
            {
                case UpdateMode.DongleOnly:
                    return UpdateDongleOnly(fwPath);
                case UpdateMode.HeadsetOnly:
                    return UpdateHeadsetOnly(fwPath);
                case UpdateMode.Both:
                    return UpdateHeadsetAndDongle(fwPath);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Step 1 - Update Dongle Firmware
        /// </summary>
        /// <param name="fwPath">Firmware path</param>
        /// <returns></returns>
        private bool UpdateDongleOnly(string fwPath)
        {
            // Flow: check the device ID, find and initialize the dongle, look up its firmware,
            // then flash it; failures before flashing return false without reporting a Failure
            // state.
            Logger.WriteLine($"{nameof(UpdateDongleOnly)} started: {_deviceId}, {fwPath}");

            if (string.IsNullOrEmpty(_deviceId))
            {
                Logger.WriteLine("Invalid device ID");
                return false;
            }

            UpdateProgress(UpdateFirmwareState.PlugAdapter, 0);

            // Returns the matched pattern rather than a device path, and leaves the SDK
            // initialized on success, which UpdateCloud2CoreWireless requires.
            string dongleDevicePath = FindDeviceAndInitAirohaSDK(
                AirohaSDK_2_10_2.AirohaDeviceType.DONGLE,
                @"HID#VID_03F0&PID_069F&MI_03&Col02");

            if (string.IsNullOrEmpty(dongleDevicePath))
            {
                Logger.WriteLine($"Can not find corresponding dongle device path for: Tread - {_deviceId}");
                return false;
            }

            FirmwareUpdateInfo dongleFWInfo = _listFirmwareInfos.Find(x => Utils.IsCultureInvariantMatch(dongleDevicePath, x.Item1))?.Item2;
            if (dongleFWInfo == null)
            {
                Logger.WriteLine($"Can not find corresponding Tread dongle firmware info for: {_deviceId}");
                return false;
            }

            UpdateProgress(UpdateFirmwareState.UpdatingAdapter, 11 * 10000);
            if (!UpdateCloud2CoreWireless(AirohaSDK_2_10_2.AirohaDeviceType.DONGLE,
                dongleFWInfo.VID, dongleFWInfo.PID, fwPath, dongleFWInfo.FirmwareFileName))
            {
                UpdateProgress(UpdateFirmwareState.Failure, 0);
                return false;
            }

            UpdateProgress(UpdateFirmwareState.Success, 1 * 1000);
            return true;
        }

        /// <summary>
        /// Step 2 - Update Headset Firmware
        /// </summary>
        /// <param name="fwPath">Firmware path</param>
        /// <returns></returns>
        private bool UpdateHeadsetOnly(string fwPath)
        {
            // Unlike the dongle and combined flows, this one does not require a device ID.
            Logger.WriteLine($"{nameof(UpdateHeadsetOnly)} started: {fwPath}");

            UpdateProgress(UpdateFirmwareState.PlugProduct, 0);

            // Tries the EML pattern first, then EPW, on every polling pass, so the first one that
            // initializes decides which firmware entry is used.
            string headsetDevicePath = FindDeviceAndInitAirohaSDK(
                AirohaSDK_2_10_2.AirohaDeviceType.HEADSET,
                C2CWTreadHeadsetEMLHidPattern,
                C2CWTreadHeadsetEPWHidPattern);

            if (string.IsNullOrEmpty(headsetDevicePath))
            {
                Logger.WriteLine($"Can not find corresponding headset device path for: Tread headset");
                return false;
            }

            UpdateProgress(UpdateFirmwareState.UpdatingProduct, 11 * 10000);

            FirmwareUpdateInfo headsetFWInfo = _listFirmwareInfos.Find(x => Utils.IsCultureInvariantMatch(headsetDevicePath, x.Item1))?.Item2;
            if (headsetFWInfo == null)
            {
                Logger.WriteLine($"Can not find corresponding Tread headset firmware info for: {headsetDevicePath}");
                return false;
            }

            if (!UpdateCloud2CoreWireless(AirohaSDK_2_10_2.AirohaDeviceType.HEADSET,
                headsetFWInfo.VID, headsetFWInfo.PID, fwPath, headsetFWInfo.FirmwareFileName))
            {
                UpdateProgress(UpdateFirmwareState.Failure, 0);
                return false;
            }

            UpdateProgress(UpdateFirmwareState.Success, 1 * 1000);
            return true;
        }

        /// <summary>
        /// Step 3 - Update Headset & Dongle Firmware
        /// </summary>
        /// <param name="fwPath">Firmware path</param>
        /// <returns></returns>
        private bool UpdateHeadsetAndDongle(string fwPath)
        {
            // The headset is updated first; UpdateCloud2CoreWireless closes the SDK afterwards, so
            // the dongle stage has to find and initialize the SDK again.
            Logger.WriteLine($"{nameof(UpdateHeadsetAndDongle)} started: {_deviceId}, {fwPath}");

            if (string.IsNullOrEmpty(_deviceId))
            {
                Logger.WriteLine("Invalid device ID");
                return false;
            }
            UpdateProgress(UpdateFirmwareState.PlugProduct, 0);

            string headsetDevicePath = FindDeviceAndInitAirohaSDK(
                AirohaSDK_2_10_2.AirohaDeviceType.HEADSET,
                C2CWTreadHeadsetEMLHidPattern,
                C2CWTreadHeadsetEPWHidPattern);

            if (string.IsNullOrEmpty(headsetDevicePath))
            {
                Logger.WriteLine($"Can not find corresponding headset device path for: Tread headset.");
                return false;
            }

            UpdateProgress(UpdateFirmwareState.UpdatingProduct, 12 * 10000);

            FirmwareUpdateInfo headsetFWInfo = _listFirmwareInfos.Find(x => Utils.IsCultureInvariantMatch(headsetDevicePath, x.Item1))?.Item2;
            if (headsetFWInfo == null)
            {
                Logger.WriteLine($"Can not find corresponding Tread headset firmware info for: {headsetDevicePath}");
                return false;
            }

            if (!UpdateCloud2CoreWireless(AirohaSDK_2_10_2.AirohaDeviceType.HEADSET,
                headsetFWInfo.VID, headsetFWInfo.PID, fwPath, headsetFWInfo.FirmwareFileName))
            {
                UpdateProgress(UpdateFirmwareState.Failure, 0);
                return false;
            }

            // Reached only after the headset update has succeeded; the user is then prompted for
            // the dongle.
            UpdateProgress(UpdateFirmwareState.PlugAdapter, 22 * 10000);

            string dongleDevicePath = FindDeviceAndInitAirohaSDK(
                AirohaSDK_2_10_2.AirohaDeviceType.DONGLE,
                @"HID#VID_03F0&PID_069F&MI_03&Col02");

            if (string.IsNullOrEmpty(dongleDevicePath))
            {
                Logger.WriteLine($"Can not find corresponding dongle device path for: Tread - {_deviceId}");
                return false;
            }

            FirmwareUpdateInfo dongleFWInfo = _listFirmwareInfos.Find(x => Utils.IsCultureInvariantMatch(dongleDevicePath, x.Item1))?.Item2;
            if (dongleFWInfo == null)
            {
                Logger.WriteLine($"Can not find corresponding Tread dongle firmware info for: {_deviceId}");
                return false;
            }

            UpdateProgress(UpdateFirmwareState.UpdatingAdapter, 22 * 10000);
            if (!UpdateCloud2CoreWireless(AirohaSDK_2_10_2.AirohaDeviceType.DONGLE,
                dongleFWInfo.VID, dongleFWInfo.PID, fwPath, dongleFWInfo.FirmwareFileName))
            {
                UpdateProgress(UpdateFirmwareState.Failure, 0);
                return false;
            }

            UpdateProgress(UpdateFirmwareState.Success, 1 * 1000);
            return true;
        }

        /// <summary>
        /// Listen for response from SDK
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="msgID"></param>
        /// <param name="msg"></param>
        private void OnReceivedAirohaSDKResponse(AirohaSDK_2_10_2.StatusCode statusCode, AirohaSDK_2_10_2.MessageID msgID, string msg)
        {
            // Sorts SDK events: PROGRESS notifications go straight to the progress UI, terminal
            // results go into the queue for WaitForSDKResponse, and status codes not listed are
            // ignored.
            Logger.WriteLine($"StatusCode: {statusCode}, MsgID: {msgID}, Msg: {msg}");

            int pro;
            switch (statusCode)
            {
                case AirohaSDK_2_10_2.StatusCode.NOTIFY:
                    {
                        if (msgID == AirohaSDK_2_10_2.MessageID.PROGRESS)
                        {
                            bool valid = int.TryParse(msg, out pro);
                            if (valid)
                            {
                                // The SDK value is scaled by ten before reporting, e.g. a message
                                // of "57" is reported as 570; text that fails to parse is dropped.
                                pro *= 10;
                                UpdateProgress(UpdateFirmwareState.Normal, pro);
                            }
                        }
                    }
                    break;

                case AirohaSDK_2_10_2.StatusCode.SUCCESS:
                    NotifySDKResponse(statusCode, msgID, msg);
                    break;

                case AirohaSDK_2_10_2.StatusCode.DFU_SUCCESS:
                    NotifySDKResponse(statusCode, msgID, msg);
                    break;

                case AirohaSDK_2_10_2.StatusCode.REBOOT:
                    NotifySDKResponse(statusCode, msgID, msg);
                    break;

                case AirohaSDK_2_10_2.StatusCode.TIMEOUT:
                case AirohaSDK_2_10_2.StatusCode.FAIL:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);
                        // The queued result wakes the waiter first; closing runs on a separate
                        // task so that the two-second sleep in SafeCloseSdk does not block the
                        // callback thread.
                        Task.Run(() =>
                        {
                            SafeCloseSdk();
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Update of Cloud II Core Wireless
        /// </summary>
        /// <param name="deviceType">Headset or Dongle</param>
        /// <param name="vid">vendor ID </param>
        /// <param name="pid">product ID</param>
        /// <param name="fwPath">file path</param>
        /// <param name="fwFile">file name</param>
        /// <returns></returns>
        private bool UpdateCloud2CoreWireless(AirohaSDK_2_10_2.AirohaDeviceType? deviceType, ushort vid, ushort pid, string fwPath, string fwFile)
        {
            // Invalid arguments or an SDK that FindDeviceAndInitAirohaSDK has not initialized
            // return false at once, without closing the SDK.
            if ((deviceType == null) || (vid == 0) || (pid == 0) || string.IsNullOrEmpty(fwPath) || string.IsNullOrEmpty(fwFile))
            {
                return false;
            }

            if (!_isSdkInitialized)
            {
                return false;
            }

            // Clears leftover results from an earlier stage so that they cannot satisfy the waits
            // below.
            CleanSdkResponseQueue();
            AirohaSDK_2_10_2.registerUpdateResultCallback(render);

            // For example, a folder "C:\fw" and the file "03F0089F.bin" give "C:\fw\03F0089F.bin",
            // which both the package query and the DFU agent use.
            string path = Path.Combine(fwPath, fwFile);

            //Test for DFU_Info
            AirohaSDK_2_10_2.getProductCategory();

            AirohaSDK_2_10_2.FotaPackageInformation fotaPackageInformation;
            fotaPackageInformation = new AirohaSDK_2_10_2.FotaPackageInformation();

            // Check the version of firmware package
            AirohaSDK_2_10_2.getDfuBinPackageInfo(path, out fotaPackageInformation);

            Logger.WriteLine("requestDFUInfo");
            AirohaSDK_2_10_2.requestDFUInfo();

            // The DFU info query gets only 3 s; each later wait uses the 360 s default.
            if (!WaitForSDKResponse(
                AirohaSDK_2_10_2.StatusCode.SUCCESS,
                AirohaSDK_2_10_2.MessageID.QUERY_DUAL_FOTA_INFO,
                3000
                ))
            {
                Logger.WriteLine("Receive fail response or timeout exceeded.");
                CleanSdkResponseQueue();
                SafeCloseSdk();
                return false;
            }

            try
            {
                // Reads the version bytes up to the first NUL; a failure here is only logged, and
                // the update goes on.
                string dataVersion = Encoding.Default.GetString(fotaPackageInformation.version.TakeWhile(x => x != '\0').ToArray());
            }
            catch (Exception ex)
            {
                Logger.WriteLine($"Failed to parse fota package firmware version, Message: {ex.Message}");
            }

            // Set Battery level to avoid restrict limitation in SDK. Use 10% directly
            AirohaSDK_2_10_2.setTargetDevice(AirohaSDK_2_10_2.AirohaCmdRecipient.LOCAL);
            AirohaSDK_2_10_2.setBatteryLevel(10);

            AirohaSDK_2_10_2.setDfuAgentFilepath(path);
            AirohaSDK_2_10_2.setDfuPartnerFilepath("");

            Logger.WriteLine("startDataTransfer");
            AirohaSDK_2_10_2.startDataTransfer();

            // The transfer step counts as done only on a REBOOT status paired with the DFU_SUCCESS
            // message ID; any FAIL or TIMEOUT aborts it.
            if (!WaitForSDKResponse(
                AirohaSDK_2_10_2.StatusCode.REBOOT,
                AirohaSDK_2_10_2.MessageID.DFU_SUCCESS
                ))
            {
                Logger.WriteLine("Receive fail response or timeout exceeded.");
                CleanSdkResponseQueue();
                SafeCloseSdk();
                return false;
            }

            Logger.WriteLine("applyNewFirmware");
            AirohaSDK_2_10_2.applyNewFirmware(0);

            // Wait when updating if needed
            if (!WaitForSDKResponse(
                AirohaSDK_2_10_2.StatusCode.DFU_SUCCESS,
                AirohaSDK_2_10_2.MessageID.DFU_FAIL
                ))
            {
                Logger.WriteLine("Receive fail response or timeout exceeded.");
                CleanSdkResponseQueue();
                SafeCloseSdk();
                return false;
            }

            // Closing here lets the next FindDeviceAndInitAirohaSDK call initialize the SDK for
            // the other device.
            SafeCloseSdk();
            CleanSdkResponseQueue();
            return true;
        }

        /// <summary>
        /// Runs on the SDK callback thread; enqueueing before Set means a woken waiter always finds
        /// the result in the queue.
        /// </summary>
        private void NotifySDKResponse(
            AirohaSDK_2_10_2.StatusCode statusCode,
            AirohaSDK_2_10_2.MessageID msgID,
            string msg)
        {
            _sdkResponseQueue.Enqueue(new Tuple<AirohaSDK_2_10_2.StatusCode, AirohaSDK_2_10_2.MessageID, string>(statusCode, msgID, msg));
            this.waitSdkResponseAutoResetEvent.Set();
        }

        /// <summary>
        /// Check response from SDK callback
        /// </summary>
        /// <param name="exceptedStatusCode">Status code</param>
        /// <param name="exceptedMsgID">Message ID</param>
        /// <param name="exceptedTimeoutInMilliseconds">Time</param>
        /// <returns></returns>
        private bool WaitForSDKResponse(
            AirohaSDK_2_10_2.StatusCode exceptedStatusCode,
            AirohaSDK_2_10_2.MessageID exceptedMsgID,
            int exceptedTimeoutInMilliseconds = -1)
        {
            // A timeout of -1 selects the 360 s default; any other value, including 0, is used as
            // given.
            int timeout = DefaultResponseTimeout;
            if (exceptedTimeoutInMilliseconds != -1)
            {
                timeout = exceptedTimeoutInMilliseconds;
            }

            DateTime exceptedTimeout = DateTime.Now.AddMilliseconds(timeout);
            bool response = false;

            while (exceptedTimeout >= DateTime.Now)
            {
                // The event only wakes the loop; the queue holds the responses, and a wait never
                // runs past the deadline.
                var remaining = exceptedTimeout - DateTime.Now;
                if (_sdkResponseQueue.IsEmpty && remaining > TimeSpan.Zero)
                    waitSdkResponseAutoResetEvent.WaitOne(remaining);

                // Only one result is taken per pass; results that neither match nor signal FAIL or
                // TIMEOUT are discarded, and the loop goes on until the deadline, which returns
                // false.
                _sdkResponseQueue.TryDequeue(out var tuple);
                if (tuple != null)
                {
                    Logger.WriteLine($"{nameof(WaitForSDKResponse)}: {tuple.Item1}, {tuple.Item2}, {tuple.Item3}");

                    if (exceptedStatusCode == tuple.Item1 &&
                        exceptedMsgID == tuple.Item2)
                    {
                        response = true;
                        break;
                    }
                    else if (tuple.Item1 == AirohaSDK_2_10_2.StatusCode.FAIL ||
                        tuple.Item1 == AirohaSDK_2_10_2.StatusCode.TIMEOUT)
                    {
                        response = false;
                        break;
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Empties the queue without looking at its contents; the event's signaled state is left as
        /// it is.
        /// </summary>
        private void CleanSdkResponseQueue()
        {
            while (_sdkResponseQueue.TryDequeue(out var _)) ;
        }

        /// <summary>
        /// Set progress bar 
        /// </summary>
        /// <param name="state">Updating mode</param>
        /// <param name="progress">Updating progress</param>
        private void UpdateProgress(UpdateFirmwareState state, int progress)
        {
            // Every stage of this updater reports under the same device model, whether the headset
            // or the dongle is being flashed.
            Center.Updater.OnUpdating(SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread, state, progress);
        }
        /// <summary>
        /// Clearing the flag inside the lock before closing lets only one caller close the SDK when
        /// the callback task and a failure path race; the two-second sleep runs while the lock is
        /// still held.
        /// </summary>
        private void SafeCloseSdk()
        {
            lock (_sdkInitGuard)
            {
                if (_isSdkInitialized)
                {
                    _isSdkInitialized = false;
                    Logger.WriteLine("close");
                    AirohaSDK_2_10_2.close();
                    Thread.Sleep(2000);
                }
            }
        }
        /// <summary>
        /// Returns the first pattern whose VID/PID initializes the SDK, or an empty string when no
        /// patterns are given or no device initializes within 60 s.
        /// </summary>
        private string FindDeviceAndInitAirohaSDK(AirohaSDK_2_10_2.AirohaDeviceType? deviceType, params string[] patterns)
        {
            if (deviceType == null || patterns.Length == 0)
            {
                return string.Empty;
            }

            bool isInitialized = false;
            string deviceFoundHardwarePattern = string.Empty;
            DateTime expectedTimeout = DateTime.Now.AddMilliseconds(DefaultFindDeviceTimeout);

            while (!isInitialized && expectedTimeout >= DateTime.Now)
            {
                foreach (string pattern in patterns)
                {
                    // Patterns whose VID and PID both parse as zero are skipped.
                    Utils.ParseVIDPID(pattern, out ushort vid, out ushort pid);

                    if (vid != 0 || pid != 0)
                    {
                        AirohaSDK_2_10_2.setConnectedDeviceType(deviceType.Value);

                        // The device type must be set before initialize; a result of -1 counts as
                        // failure, and the SDK is closed before the next pattern is tried.
                        int initResult = AirohaSDK_2_10_2.initialize(vid, pid);

                        Thread.Sleep(1000);

                        if (initResult == -1)
                        {
                            AirohaSDK_2_10_2.close();

                            continue;
                        }

                        Logger.WriteLine($"Initialized: VID: {vid}, PID: {pid}");
                        deviceFoundHardwarePattern = pattern;
                        isInitialized = true;
                        break;
                    }
                }
            }

            if (isInitialized)
            {
                // Published under the same lock that SafeCloseSdk uses, so the flag and the close
                // stay consistent.
                lock (_sdkInitGuard)
                {
                    _isSdkInitialized = true;
                }
            }

            return deviceFoundHardwarePattern;
        }
    }
}
