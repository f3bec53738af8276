/*
 * Drives a two-stage firmware update for a wireless headset and then its dongle through the Airoha
 * SDK functions. UpdateFirmware looks for the headset by trying VID/PID patterns until the SDK
 * initializes, flashes it and closes the SDK, then does the same for the dongle. Each flash
 * registers the shared callback, issues an SDK command and blocks in WaitForSDKResponse, while the
 * callback pushes results into a concurrent queue and signals an AutoResetEvent. The lock-guarded
 * _isSdkInitialized flag links the find step, the flash step and SafeCloseSdk, which may also run
 * on a pool thread after a FAIL or TIMEOUT.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ValriRex.Common;
using ValriRex.Common.AirohaSDK_2_10_2;
using ValriRex.Devices;
using static ValriRex.Devices.SelviTecCenter;
using static ValriRex.Common.AirohaSDK_2_10_2.AirohaSDK_2_10_2;
using System.IO;
using System.Threading;

namespace ValriRex.Updaters
{
    public class Cloud2CoreWirelessUpdater
    {
        /// <summary>
        /// 360000 ms is six minutes, the wait for each SDK response unless the caller passes its
        /// own timeout.
        /// </summary>
        private const int DefaultResponseTimeout = 360000; //ms
        /// <summary>
        /// One minute for FindDeviceAndInitAirohaSDK to keep retrying initialize before giving up.
        /// </summary>
        private const int DefaultFindDeviceTimeout = 60000; //ms

        /// <summary>
        /// These patterns serve two purposes: Utils.ParseVIDPID reads the VID/PID from them when
        /// initializing, and the pattern that succeeds is matched back against _listFirmwareInfos.
        /// </summary>
        private const string C2CWHeadsetEPWHidPattern = "VID_03F0&PID_0896";
        private const string C2CWHeadsetEMLHidPattern = "VID_03F0&PID_0795";

        /// <summary>
        /// Static, so each new instance replaces it with a delegate bound to that instance; keeping
        /// it in a field keeps the delegate handed to registerUpdateResultCallback referenced.
        /// </summary>
        private static AirohaSDK_2_10_2.SDK_ResultCallback render;

        /// <summary>
        /// Set only after a successful initialize and cleared only by SafeCloseSdk;
        /// UpdateCloud2CoreWireless returns false while it is false.
        /// </summary>
        private bool _isSdkInitialized;
        private string _deviceId;
        /// <summary>
        /// Pairs each device pattern with the VID, PID and file name used to flash it; entries are
        /// found with Utils.IsCultureInvariantMatch against the pattern that initialized.
        /// </summary>
        private List<Tuple<string, FirmwareUpdateInfo>> _listFirmwareInfos = new List<Tuple<string, FirmwareUpdateInfo>>();
        private object _sdkInitGuard = new object();

        /// <summary>
        /// Signalled once per queued response so WaitForSDKResponse can sleep until the callback
        /// delivers something.
        /// </summary>
        private AutoResetEvent waitSdkResponseAutoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Filled from the SDK callback thread and drained by the waiting update thread, which is
        /// why a concurrent queue is used.
        /// </summary>
        private ConcurrentQueue<Tuple<StatusCode, MessageID, string>> _sdkResponseQueue = new ConcurrentQueue<Tuple<StatusCode, MessageID, string>>();

        public Cloud2CoreWirelessUpdater(string deviceId)
        {
            _deviceId = deviceId;

            _listFirmwareInfos.Add(
                    new Tuple<string, FirmwareUpdateInfo>(
                        C2CWHeadsetEPWHidPattern,
                            new FirmwareUpdateInfo()
                            {
                                VID = 0x03F0,
                                PID = 0x0896,
                                FirmwareFileName = "03F00896.bin",
                                LatestFirmwareVersion = 12563 // Upgrade file version
                            }));

            _listFirmwareInfos.Add(
                    new Tuple<string, FirmwareUpdateInfo>(
                        C2CWHeadsetEMLHidPattern,
                            new FirmwareUpdateInfo()
                            {
                                VID = 0x03F0,
                                PID = 0x0795,
                                FirmwareFileName = "03F00795.bin",
                                LatestFirmwareVersion = 12563 // Upgrade file version
                            }));

            // This pattern carries interface and collection parts and is passed verbatim to
            // FindDeviceAndInitAirohaSDK in step 3, so the lookup there matches this entry.
            _listFirmwareInfos.Add(
                    new Tuple<string, FirmwareUpdateInfo>(
                        "HID#VID_03F0&PID_0995&MI_03&Col02",
                            new FirmwareUpdateInfo()
                            {
                                VID = 0x03F0,
                                PID = 0x0995,
                                FirmwareFileName = "03F00995.bin",
                                LatestFirmwareVersion = 0 // We dont display the wireless adapter FW version, so just assign 0
                            }));

            // Registered with the SDK before each flash in UpdateCloud2CoreWireless.
            render = new SDK_ResultCallback(OnReceivedAirohaSDKResponse);
        }

        /// <summary>
        /// fwPath is a folder: each part's file name is combined with it. Any stage failing returns
        /// false, but Failure progress is reported only when a flash fails, not when a device or
        /// its firmware entry is not found.
        /// </summary>
        public bool UpdateFirmware(string fwPath)
        {
            Logger.WriteLine($"UpdateFirmware started: {_deviceId}, {fwPath}");

            if (string.IsNullOrEmpty(_deviceId))
            {
                Logger.WriteLine("Invalid device ID");
                return false; // failed
            }

            UpdateProgress(UpdateFirmwareState.PlugProduct, 0);

            // Step 1 - Find device path and initialize SDK for the headset part
            var headsetDevicePath = FindDeviceAndInitAirohaSDK(AirohaDeviceType.HEADSET, C2CWHeadsetEMLHidPattern, C2CWHeadsetEPWHidPattern);
            if (string.IsNullOrEmpty(headsetDevicePath))
            {
                Logger.WriteLine($"Can not find corresponding headset device path for: Cloud2CoreWireless - {_deviceId}");
                return false; // failed
            }


            // Step 2 - Update headset part
            UpdateProgress(UpdateFirmwareState.UpdatingProduct, 120000);

            // headsetDevicePath is whichever pattern initialized, so this picks the entry for that
            // headset variant.
            var headsetFwInfo = _listFirmwareInfos.Find(x => Utils.IsCultureInvariantMatch(headsetDevicePath, x.Item1))?.Item2;
            if (headsetFwInfo == null)
            {
                Logger.WriteLine($"Can not find corresponding Cloud2CoreWireless headset firmware info for: {headsetDevicePath}");
                return false; // failed
            }

            if (!UpdateCloud2CoreWireless(AirohaDeviceType.HEADSET, headsetFwInfo.VID, headsetFwInfo.PID, fwPath, headsetFwInfo.FirmwareFileName))
            {
                UpdateProgress(UpdateFirmwareState.Failure, 0);
                return false;
            }

            // Step 3 - Find device path and initialize SDK for the dongle part
            UpdateProgress(UpdateFirmwareState.PlugAdapter, 220000);
            var dongleDevicePath = FindDeviceAndInitAirohaSDK(AirohaDeviceType.DONGLE, "HID#VID_03F0&PID_0995&MI_03&Col02");
            if (string.IsNullOrEmpty(dongleDevicePath))
            {
                Logger.WriteLine($"Can not find corresponding dongle device path for: Cloud2CoreWireless - {_deviceId}");
                return false; // failed
            }

            // Step 4 - Update dongle part
            var dongleFwInfo = _listFirmwareInfos.Find(x => Utils.IsCultureInvariantMatch(dongleDevicePath, x.Item1))?.Item2;
            if (dongleFwInfo == null)
            {
                Logger.WriteLine($"Can not find corresponding Cloud2CoreWireless dongle firmware info for: {_deviceId}");
                return false; // failed
            }

            UpdateProgress(UpdateFirmwareState.UpdatingAdapter, 220000);
            if (!UpdateCloud2CoreWireless(AirohaDeviceType.DONGLE, dongleFwInfo.VID, dongleFwInfo.PID, fwPath, dongleFwInfo.FirmwareFileName))
            {
                UpdateProgress(UpdateFirmwareState.Failure, 0);
                return false;
            }

            // 1000 equals what an SDK progress message of 100 becomes after the ×10 scaling in the
            // callback.
            UpdateProgress(UpdateFirmwareState.Success, 1000);
            return true; // success
        }

        #region SDK event call backs
        /// <summary>
        /// NOTIFY messages only feed progress and are never queued; SUCCESS, DFU_SUCCESS, REBOOT,
        /// FAIL and TIMEOUT are queued for WaitForSDKResponse; any other status is logged and
        /// dropped.
        /// </summary>
        private void OnReceivedAirohaSDKResponse(StatusCode statusCode, MessageID msgID, string msg)
        {
            Logger.WriteLine($"StatusCode: {statusCode}, MsgID: {msgID}, Msg: {msg}");

            int pp = 0;
            switch (statusCode)
            {
                case StatusCode.NOTIFY:
                    {
                        if (msgID == MessageID.PROGRESS && int.TryParse(msg, out pp))
                        {
                            // A progress message of "37" is reported as 370; a non-numeric message
                            // is ignored.
                            pp = pp * 10;
                            UpdateProgress(UpdateFirmwareState.Normal, pp);
                        }
                        return;
                    }
                case StatusCode.SUCCESS:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);
                        break;
                    }
                case StatusCode.DFU_SUCCESS:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);
                        break;
                    }
                case StatusCode.REBOOT:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);
                        break;
                    }
                case StatusCode.FAIL:
                case StatusCode.TIMEOUT:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);
                        // Closing on a pool thread keeps the callback from being held by the lock
                        // and the two-second sleep in SafeCloseSdk; the waiter also sees
                        // FAIL/TIMEOUT and returns false.
                        Task.Run(() => { SafeCloseSdk(); });
                        break;
                    }
                default:
                    return;
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Requires an initialized SDK. Runs three SDK steps, each gated on a specific
        /// status/message pair: requestDFUInfo within 3 s, then startDataTransfer and
        /// applyNewFirmware with the six-minute default; any unmet wait cleans up, closes the SDK
        /// and returns false.
        /// </summary>
        private bool UpdateCloud2CoreWireless(AirohaDeviceType? deviceType, ushort vid, ushort pid, string fwPath, string fwFile)
        {
            if (deviceType == null || vid == 0 || pid == 0 || string.IsNullOrEmpty(fwPath) || string.IsNullOrEmpty(fwFile)
                || !_isSdkInitialized)
            {
                return false;
            }

            // Clean response queue
            CleanSdkResponseQueue();

            registerUpdateResultCallback(render);
            string _fotaPath = Path.Combine(fwPath, fwFile);

            getProductCategory();
            FotaPackageInformation info = new FotaPackageInformation();
            // info is filled from the package file; its version bytes are read only below.
            getDfuBinPackageInfo(_fotaPath, out info);

            Logger.WriteLine("requestDFUInfo");
            requestDFUInfo();

            if (!WaitForSDKResponse(StatusCode.SUCCESS, MessageID.QUERY_DUAL_FOTA_INFO, 3000))
            {
                Logger.WriteLine("Receive fail response or timeout exceeded.");
                CleanSdkResponseQueue();
                SafeCloseSdk();
                return false;
            }

            try
            {
                // Takes bytes up to the first zero byte; a parse failure is only logged and does
                // not stop the update.
                var fwVersionString = Encoding.Default.GetString(info.version.TakeWhile(x => x != 0).ToArray());
            }
            catch (Exception ex)
            {
                Logger.WriteLine($"Failed to parse fota package firmware version, Message: {ex.Message}");
            }

            // Do the update
            setTargetDevice(AirohaCmdRecipient.LOCAL);
            setBatteryLevel(10);
            setDfuAgentFilepath(_fotaPath);
            setDfuPartnerFilepath("");

            Logger.WriteLine("startDataTransfer");
            startDataTransfer();
            if (!WaitForSDKResponse(StatusCode.REBOOT, MessageID.DFU_SUCCESS))
            {
                Logger.WriteLine("Receive fail response or timeout exceeded.");
                CleanSdkResponseQueue();
                SafeCloseSdk();
                return false;
            }

            Logger.WriteLine("applyNewFirmware");
            applyNewFirmware(0);
            if (!WaitForSDKResponse(StatusCode.DFU_SUCCESS, MessageID.DFU_FAIL))
            {
                Logger.WriteLine("Receive fail response or timeout exceeded.");
                CleanSdkResponseQueue();
                SafeCloseSdk();
                return false;
            }

            // Closing here leaves the SDK free for the next FindDeviceAndInitAirohaSDK call on the
            // dongle.
            SafeCloseSdk();
            CleanSdkResponseQueue();
            return true; // success
        }

        /// <summary>
        /// Enqueue comes before Set so a woken waiter always finds the item in the queue.
        /// </summary>
        private void NotifySDKResponse(StatusCode statusCode, MessageID msgID, string msg)
        {
            _sdkResponseQueue.Enqueue(new Tuple<StatusCode, MessageID, string>(statusCode, msgID, msg));
            waitSdkResponseAutoResetEvent.Set();
        }

        /// <summary>
        /// -1 selects DefaultResponseTimeout. Each pass takes at most one response: the expected
        /// status/message pair returns true, FAIL or TIMEOUT returns false, and anything else is
        /// logged and discarded, e.g. a stray SUCCESS while waiting for REBOOT/DFU_SUCCESS. Passing
        /// the deadline returns false.
        /// </summary>
        private bool WaitForSDKResponse(StatusCode exceptedStatusCode, MessageID exceptedMsgID, int exceptedTimeoutInMilliseconds = -1)
        {
            int timeout = DefaultResponseTimeout;
            if (exceptedTimeoutInMilliseconds != -1)
                timeout = exceptedTimeoutInMilliseconds;

            var dt = DateTime.Now.AddMilliseconds(timeout);
            var updated = false;
            while (dt >= DateTime.Now)
            {
                var remaining = dt - DateTime.Now;
                // The event can stay set from an item already dequeued, so a pass may find nothing
                // and loop; the positive-remaining check avoids passing a negative TimeSpan to
                // WaitOne, which throws.
                if (_sdkResponseQueue.IsEmpty && remaining > TimeSpan.Zero)
                    waitSdkResponseAutoResetEvent.WaitOne(remaining);
                _sdkResponseQueue.TryDequeue(out Tuple<StatusCode, MessageID, string> responseValue);
                if (responseValue != null)
                {
                    Logger.WriteLine($"WaitForSDKResponse: {responseValue.Item1}, {responseValue.Item2}, {responseValue.Item3}");
                    if (exceptedStatusCode == responseValue.Item1 && exceptedMsgID == responseValue.Item2)
                    {
                        updated = true;
                        break;
                    }
                    if (responseValue.Item1 == StatusCode.FAIL || responseValue.Item1 == StatusCode.TIMEOUT)
                    {
                        updated = false;
                        break;
                    }
                }
            }

            return updated;
        }

        private void CleanSdkResponseQueue()
        {
            // Dequeues until empty; does not reset the event, which WaitForSDKResponse tolerates
            // by re-checking the queue.
            while (_sdkResponseQueue.TryDequeue(out Tuple<StatusCode, MessageID, string> responseValue)) { }
        }

        private void UpdateProgress(UpdateFirmwareState state, int progress)
        {
            // Headset and dongle stages are both reported under the one headset model.
            Center.Updater.OnUpdating(SelviTecDeviceModel.Headset_Cloud2CoreWireless, state, progress);
        }

        /// <summary>
        /// Taking the lock and clearing the flag first means close runs once per successful
        /// initialize, even when the callback's background task and the update path both call here.
        /// </summary>
        private void SafeCloseSdk()
        {
            lock (_sdkInitGuard)
            {
                if (_isSdkInitialized)
                {
                    _isSdkInitialized = false;
                    Logger.WriteLine("close");
                    close();
                    Thread.Sleep(2000); // It may fail when initializing again due to closed not yet finished, so here we add some delay
                }
            }
        }

        /// <summary>
        /// Retries every pattern in order until initialize succeeds or a minute passes, returning
        /// the successful pattern or an empty string. Each attempt sleeps one second; patterns
        /// whose parsed VID and PID are both zero are skipped without sleeping.
        /// </summary>
        private string FindDeviceAndInitAirohaSDK(AirohaDeviceType? deviceType, params string[] patterns)
        {
            if (deviceType == null || patterns.Length == 0)
                return string.Empty;

            var isOK = false;
            var foundDevicepath = string.Empty;
            var dt = DateTime.Now.AddMilliseconds(DefaultFindDeviceTimeout);
            while (!isOK && dt >= DateTime.Now)
            {
                foreach (var pattern in patterns)
                {
                    Utils.ParseVIDPID(pattern, out ushort vid, out ushort pid);
                    if (vid != 0 || pid != 0)
                    {
                        setConnectedDeviceType(deviceType.Value);

                        var ret = initialize(vid, pid);
                        Thread.Sleep(1000);
                        // A failed initialize is closed before the next pattern so the SDK starts
                        // clean on the next try.
                        if (ret == -1) // Wrong PID/VID pair
                        {
                            close(); // could not init device we should close sdk
                            continue;
                        }

                        Logger.WriteLine($"Initialized: VID: {vid}, PID: {pid}");

                        foundDevicepath = pattern;
                        isOK = true;
                        break;
                    }
                }
            }

            // The flag is set only after the loop, under the same lock SafeCloseSdk uses.
            if (isOK)
            {
                lock (_sdkInitGuard)
                {
                    _isSdkInitialized = true;
                }
            }

            return foundDevicepath;
        }
        #endregion
    }
}
