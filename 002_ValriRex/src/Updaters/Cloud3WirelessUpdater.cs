/*
 * Updates a wireless headset and then its dongle through a vendor SDK that handles one connected
 * device at a time. FindDeviceAndInitAirohaSDK retries SDK initialisation for a device type and
 * sets _isSdkInitialized, and UpdateCloud3Wireless refuses to run unless that flag is set, so
 * every update step must come after a successful find. UpdateCloud3Wireless issues three SDK
 * commands (query DFU info, start data transfer, apply firmware) and blocks in WaitForSDKResponse
 * after each one. Meanwhile OnReceivedAirohaSDKResponse, called by the SDK, turns progress
 * notifications into progress reports and passes final status codes through a queue and an
 * AutoResetEvent. SafeCloseSdk clears the flag under a lock, so both threads can call it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValriRex.Common;
using ValriRex.Common.AirohaSDK_3_3_4;
using ValriRex.Devices;

namespace ValriRex.Updaters
{
    /// <summary>
    /// Each instance serves one device id; the response queue, wake event and init flag are shared
    /// between the thread that runs UpdateFirmware and the SDK callback.
    /// </summary>
    public class Cloud3WirelessUpdater
    {
        /// <summary>
        /// Applies when WaitForSDKResponse is called without a timeout, which covers the transfer
        /// and apply steps; 360000 ms is six minutes.
        /// </summary>
        private const int DefaultResponseTimeout = 360000; //ms
        /// <summary>
        /// How long FindDeviceAndInitAirohaSDK keeps retrying initialize before it returns an empty
        /// path.
        /// </summary>
        private const int DefaultFindDeviceTimeout = 60 * 1000; //ms
        private const string C3WHeadsetHidPattern = @"VID_03F0&PID_0E9D";
        /// <summary>
        /// Serialises reads and writes of _isSdkInitialized in SafeCloseSdk and
        /// FindDeviceAndInitAirohaSDK, so a close started by the callback and a close on the
        /// updating thread call the SDK's close at most once.
        /// </summary>
        private object _sdkInitGuard = new object();
        /// <summary>
        /// Static, so it is shared by all instances and each constructor replaces it; the callback
        /// that UpdateCloud3Wireless registers goes to the most recently constructed updater.
        /// </summary>
        private static AirohaSDK_3_3_4.SDK_ResultCallback render;
        private AutoResetEvent waitSdkResponseAutoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds status code, message id and message text for each final response; progress
        /// notifications are never queued.
        /// </summary>
        private ConcurrentQueue<Tuple<AirohaSDK_3_3_4.StatusCode, AirohaSDK_3_3_4.MessageID, string>> _sdkResponseQueue = new ConcurrentQueue<Tuple<AirohaSDK_3_3_4.StatusCode, AirohaSDK_3_3_4.MessageID, string>>();
        private bool _isSdkInitialized = false;
        private string _deviceId;

        public Cloud3WirelessUpdater(string deviceId)
        {
            _deviceId = deviceId;
            // The delegate is kept in a field so that it stays referenced while the SDK may still
            // call it after registration.
            render = new AirohaSDK_3_3_4.SDK_ResultCallback(OnReceivedAirohaSDKResponse);
        }

        public bool UpdateFirmware(string fwPath)
        {
            Logger.WriteLine($"UpdateHeadsetAndDongle started: {_deviceId}, {fwPath}");

            if (string.IsNullOrEmpty(_deviceId))
            {
                Logger.WriteLine($"Invalid device ID");
                return false;
            }

            // The headset must be found and initialised first; the dongle is handled only after
            // the headset update succeeds.
            UpdateProgress(UpdateFirmwareState.PlugProduct, 0);
            var deviceDataPath = FindDeviceAndInitAirohaSDK(AirohaSDK_3_3_4.AirohaDeviceType.HEADSET, C3WHeadsetHidPattern);
            // This path returns false without reporting the Failure state, unlike a failed update
            // step.
            if (string.IsNullOrEmpty(deviceDataPath))
            {
                Logger.WriteLine($"Can not find corresponding headset device path for: Cloud 3 Wireless headset.");
                return false;
            }

            UpdateProgress(UpdateFirmwareState.UpdatingProduct, 120000);
            // The firmware folder holds one image per device, selected here by file name.
            if (!UpdateCloud3Wireless(AirohaSDK_3_3_4.AirohaDeviceType.HEADSET, 1008, 3741, fwPath, "03F00E9D.bin")) //0x03F0, 0x0E9D
            {
                UpdateProgress(UpdateFirmwareState.Failure);
                return false;
            }

            UpdateProgress(UpdateFirmwareState.PlugAdapter, 220000);
            // Only the VID and PID parsed from this pattern reach the SDK; the interface and
            // collection suffix play no part in initialisation.
            deviceDataPath = FindDeviceAndInitAirohaSDK(AirohaSDK_3_3_4.AirohaDeviceType.DONGLE, @"HID#VID_03F0&PID_0C9D&MI_03&Col01");
            if (string.IsNullOrEmpty(deviceDataPath))
            {
                Logger.WriteLine($"Can not find corresponding dongle device path for: Cloud 3 Wireless - {_deviceId}");
                return false;
            }

            UpdateProgress(UpdateFirmwareState.UpdatingAdapter, 220000);
            if (!UpdateCloud3Wireless(AirohaSDK_3_3_4.AirohaDeviceType.DONGLE, 1008, 3229, fwPath, "03F00C9D.bin")) //0x03F0, 0x0C9D
            {
                UpdateProgress(UpdateFirmwareState.Failure);
                return false;
            }
            UpdateProgress(UpdateFirmwareState.Success, 1000);

            return true;
        }

        private bool UpdateCloud3Wireless(AirohaSDK_3_3_4.AirohaDeviceType? deviceType, ushort vid, ushort pid, string fwPath, string fwFile)
        {
            // Also fails when no successful FindDeviceAndInitAirohaSDK has run since the last
            // SafeCloseSdk.
            if (!deviceType.HasValue || vid == 0 || pid == 0 || string.IsNullOrEmpty(fwPath) || string.IsNullOrEmpty(fwFile) || !_isSdkInitialized)
            {
                return false;
            }

            // Drops responses left from an earlier step or device, so that a stale SUCCESS or FAIL
            // cannot satisfy the waits below.
            CleanSdkResponseQueue();
            // Registered before any command is issued, so the first response cannot be missed.
            AirohaSDK_3_3_4.registerUpdateResultCallback(render);
            var agentFilePath = Path.Combine(fwPath, fwFile);
            var productCategory = AirohaSDK_3_3_4.getProductCategory();

            AirohaSDK_3_3_4.FotaPackageInformation packageInfo = new AirohaSDK_3_3_4.FotaPackageInformation();
            AirohaSDK_3_3_4.getDfuBinPackageInfo(agentFilePath, out packageInfo);

            // get device version
            Logger.WriteLine($"requestDFUInfo");
            AirohaSDK_3_3_4.requestDFUInfo();
            // The info query waits only 3000 ms, unlike the default six minutes used for the
            // transfer and apply steps.
            if (!WaitForSDKResponse(AirohaSDK_3_3_4.StatusCode.SUCCESS, AirohaSDK_3_3_4.MessageID.QUERY_DUAL_FOTA_INFO, 3000))
            {
                Logger.WriteLine($"Receive fail response or timeout exceeded.");
                CleanSdkResponseQueue();
                SafeCloseSdk();
                return false;
            }

            try
            {
                var newFwVersion = System.Text.Encoding.Default.GetString(packageInfo.version.TakeWhile(x => x != 0).ToArray());
            }
            catch (Exception ex)
            {
                Logger.WriteLine($"Failed to parse fota package firmware version, Message: {ex.Message}");
            }

            // The target, battery level and file paths are set before startDataTransfer, which
            // reads them.
            AirohaSDK_3_3_4.setTargetDevice(AirohaSDK_3_3_4.AirohaCmdRecipient.LOCAL);
            AirohaSDK_3_3_4.setBatteryLevel(10);
            AirohaSDK_3_3_4.setDfuAgentFilepath(agentFilePath);
            AirohaSDK_3_3_4.setDfuPartnerFilepath("");
            Logger.WriteLine($"startDataTransfer");
            AirohaSDK_3_3_4.startDataTransfer();
            // The transfer is accepted only when a REBOOT status arrives with the DFU_SUCCESS
            // message id; a FAIL or TIMEOUT ends the wait early.
            if (!WaitForSDKResponse(AirohaSDK_3_3_4.StatusCode.REBOOT, AirohaSDK_3_3_4.MessageID.DFU_SUCCESS))
            {
                Logger.WriteLine($"Receive fail response or timeout exceeded.");
                CleanSdkResponseQueue();
                SafeCloseSdk();
                return false;
            }

            Logger.WriteLine($"applyNewFirmware");
            AirohaSDK_3_3_4.applyNewFirmware(0);
            if (!WaitForSDKResponse(AirohaSDK_3_3_4.StatusCode.DFU_SUCCESS, AirohaSDK_3_3_4.MessageID.DFU_FAIL))
            {
                Logger.WriteLine($"Receive fail response or timeout exceeded.");
                CleanSdkResponseQueue();
                SafeCloseSdk();
                return false;
            }

            // On success the SDK is closed, so the next device must be found and initialised again
            // before it can be updated.
            SafeCloseSdk();
            CleanSdkResponseQueue();

            return true;
        }

        private bool WaitForSDKResponse(AirohaSDK_3_3_4.StatusCode exceptedStatusCode, AirohaSDK_3_3_4.MessageID exceptedMsgID, int exceptedTimeoutInMilliseconds = -1)
        {
            var retVal = false;
            // A timeout of -1 means the default; any other value, including 0, is used as given.
            var finalTimeout = DefaultResponseTimeout;
            if (exceptedTimeoutInMilliseconds != -1)
            {
                finalTimeout = exceptedTimeoutInMilliseconds;
            }

            var timeoutAt = DateTime.Now.AddMilliseconds(finalTimeout);

            // A timeout of 0 still allows one pass, because the deadline is compared with >=.
            while (timeoutAt >= DateTime.Now)
            {
                // The event only wakes the loop; the queue holds the responses, and a wait never
                // runs past the deadline.
                var remaining = timeoutAt - DateTime.Now;
                if (_sdkResponseQueue.IsEmpty && remaining > TimeSpan.Zero)
                    waitSdkResponseAutoResetEvent.WaitOne(remaining);
                _sdkResponseQueue.TryDequeue(out var respond);

                // A response that matches neither the expected pair nor FAIL/TIMEOUT is logged and
                // discarded, and the loop keeps waiting until the same deadline.
                if (respond != null)
                {
                    Logger.WriteLine($"{nameof(WaitForSDKResponse)}: {respond.Item1}, {respond.Item2}, {respond.Item3}");

                    if (exceptedStatusCode == respond.Item1 && exceptedMsgID == respond.Item2)
                    {
                        retVal = true;
                        break;
                    }
                    else if (respond.Item1 == AirohaSDK_3_3_4.StatusCode.FAIL || respond.Item1 == AirohaSDK_3_3_4.StatusCode.TIMEOUT)
                    {
                        retVal = false;
                        break;
                    }
                }
            }

            return retVal;
        }

        private void CleanSdkResponseQueue()
        {
            // Drains until TryDequeue reports empty; the event is not reset here, so the next wait
            // may wake once with nothing queued and simply loop.
            while (_sdkResponseQueue.TryDequeue(out _)) { }
        }

        private void UpdateProgress(UpdateFirmwareState state, int progress = 0)
        {
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Headset_Cloud3Wireless, state, progress);
        }

        private void SafeCloseSdk()
        {
            lock (_sdkInitGuard)
            {
                // The flag is cleared before close is called, so a second caller that is waiting
                // on the lock sees false and skips.
                if (_isSdkInitialized)
                {
                    _isSdkInitialized = false;
                    Logger.WriteLine($"close");
                    AirohaSDK_3_3_4.close();
                    // Holds the lock for two seconds after closing, which also delays any find
                    // that would set the flag.
                    Thread.Sleep(2000);
                }
            }
        }

        #region SDK Response Callback

        private void NotifySDKResponse(AirohaSDK_3_3_4.StatusCode statusCode, AirohaSDK_3_3_4.MessageID msgID, string msg)
        {
            _sdkResponseQueue.Enqueue(new Tuple<AirohaSDK_3_3_4.StatusCode, AirohaSDK_3_3_4.MessageID, string>(statusCode, msgID, msg));
            waitSdkResponseAutoResetEvent.Set();
        }

        private void OnReceivedAirohaSDKResponse(AirohaSDK_3_3_4.StatusCode statusCode, AirohaSDK_3_3_4.MessageID msgID, string msg)
        {
            Logger.WriteLine($"StatusCode: {statusCode}, MsgID: {msgID}, Msg: {msg}");
            switch (statusCode)
            {
                case AirohaSDK_3_3_4.StatusCode.NOTIFY:
                    // Non-numeric progress text is ignored; for example "45" becomes 450 on the
                    // same 0 to 1000 scale that the final Success report uses.
                    if (msgID == AirohaSDK_3_3_4.MessageID.PROGRESS && int.TryParse(msg, out var progress))
                    {
                        progress = progress * 10; //Adjust, it uses 100 as the max progress
                        UpdateProgress(UpdateFirmwareState.Normal, progress);
                    }
                    break;
                // SUCCESS, DFU_SUCCESS and REBOOT are only queued; WaitForSDKResponse decides
                // whether they match.
                case AirohaSDK_3_3_4.StatusCode.SUCCESS:
                    NotifySDKResponse(statusCode, msgID, msg);
                    break;
                case AirohaSDK_3_3_4.StatusCode.DFU_SUCCESS:
                    NotifySDKResponse(statusCode, msgID, msg);
                    break;
                case AirohaSDK_3_3_4.StatusCode.REBOOT:
                    NotifySDKResponse(statusCode, msgID, msg);
                    break;
                case AirohaSDK_3_3_4.StatusCode.TIMEOUT:
                // A failure is queued first so the waiting thread ends its wait, and then the SDK
                // is closed on a background task rather than inside the SDK's own callback.
                case AirohaSDK_3_3_4.StatusCode.FAIL:
                    NotifySDKResponse(statusCode, msgID, msg);

                    Task.Run(() =>
                    {
                        SafeCloseSdk();
                    });
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Find device devicePaths

        /// <summary>
        ///     Because UWP app run in sandbox, cannot detect device by itself, need to find the correct Hid path to init the SDK.
        /// </summary>
        private string FindDeviceAndInitAirohaSDK(AirohaSDK_3_3_4.AirohaDeviceType? deviceType, params string[] patterns)
        {
            // With no device type or no patterns there is nothing to try, so it returns an empty
            // string at once, as a timeout would.
            if (!deviceType.HasValue || patterns.Length == 0)
            {
                return string.Empty;
            }

            var isInitialized = false;
            var retVal = string.Empty;

            var shouldTimeoutAt = DateTime.Now.AddMilliseconds(DefaultFindDeviceTimeout);
            // The deadline is checked only between passes over the patterns; each attempt takes at
            // least one second because of the sleep.
            while (!isInitialized && shouldTimeoutAt >= DateTime.Now)
            {
                foreach (var pattern in patterns)
                {
                    Utils.ParseVIDPID(pattern, out var vid, out var pid);

                    // A pattern that parses to VID 0 and PID 0 is skipped without sleeping.
                    if (vid != 0 || pid != 0)
                    {
                        AirohaSDK_3_3_4.setConnectedDeviceType(deviceType.Value);
                        // initialize returning -1 means failure; the SDK is then closed before the
                        // next attempt so it starts clean, and any other value counts as
                        // initialised.
                        var result = AirohaSDK_3_3_4.initialize(vid, pid);
                        Thread.Sleep(1000);
                        if (result == -1)
                        {
                            AirohaSDK_3_3_4.close();
                        }
                        else
                        {
                            Logger.WriteLine($"Initialized: VID: {vid}, PID: {pid}");
                            // Returns the matching pattern text itself, not a device path; callers
                            // only test it for empty.
                            retVal = pattern;
                            isInitialized = true;
                            break;
                        }
                    }
                }
            }

            // The flag is set under the lock so that it cannot race with SafeCloseSdk.
            if (isInitialized)
            {
                lock (_sdkInitGuard)
                {
                    _isSdkInitialized = true;
                }
            }

            return retVal;
        }

        #endregion
    }
}
