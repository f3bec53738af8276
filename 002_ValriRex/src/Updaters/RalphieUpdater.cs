/*
 * Updates a wireless headset's USB dongle through a callback-driven SDK: it waits for the dongle's
 * HID interface, initializes the SDK for that vendor and product, and steps through query, data
 * transfer and apply. Each SDK step answers asynchronously; OnReceivedAirohaSDKResponse queues
 * results and signals an auto-reset event, and WaitForSDKResponse blocks the updating thread until
 * the expected status and message pair arrives, a failure arrives, or time runs out.
 * _isSdkInitialized, guarded by a lock, lets close run once whether it comes from the update path
 * or from the background close started on FAIL or TIMEOUT.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ValriRex.Common;
using ValriRex.Devices;
using static ValriRex.Devices.SelviTecCenter;
using System.Linq;
using System.Threading.Tasks;
using ValriRex.Common.AirohaSDK_3_3_1;

namespace ValriRex.Updaters
{
    public class RalphieUpdater
    {
        /// <summary>
        /// Static holder of the callback passed to registerUpdateResultCallback; each new instance
        /// replaces it with a delegate bound to itself.
        /// </summary>
        private static AirohaSDK_3_3_1.SDK_ResultCallback render;

        /// <summary>
        /// Set after a successful initialize and cleared by SafeCloseSdk; read and written only
        /// under _sdkInitGuard.
        /// </summary>
        private bool _isSdkInitialized = false;
        private object _sdkInitGuard = new object();
        /// <summary>
        /// Signaled by NotifySDKResponse after each enqueue; WaitForSDKResponse waits on it only
        /// while the queue is empty.
        /// </summary>
        private AutoResetEvent waitSdkResponseAutoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds status, message ID and text for each queued SDK result in arrival order; progress
        /// notifications and ignored statuses never enter it.
        /// </summary>
        private ConcurrentQueue<Tuple<AirohaSDK_3_3_1.StatusCode, AirohaSDK_3_3_1.MessageID, string>> _sdkResponseQueue = new ConcurrentQueue<Tuple<AirohaSDK_3_3_1.StatusCode, AirohaSDK_3_3_1.MessageID, string>>();
        /// <summary>
        /// Serves both as the default wait for SDK responses and as the limit for finding the
        /// dongle.
        /// </summary>
        private const int DefaultResponseTimeout = 6 * 60 * 1000; //6 minute

        private string _deviceId;
        public RalphieUpdater(string deviceId)
        {
            _deviceId = deviceId;

            render = new AirohaSDK_3_3_1.SDK_ResultCallback(OnReceivedAirohaSDKResponse);
        }

        /// <summary>
        /// Returns false without touching the SDK when the device id is empty or no dongle appears
        /// within six minutes; these two early exits send no Failure progress. Otherwise it reports
        /// Failure or Success from the dongle update.
        /// </summary>
        public bool UpdateFirmware(string fwPath)
        {
            if (string.IsNullOrEmpty(_deviceId))
            {
                Logger.WriteLine("Invalid device ID");
                return false;
            }

            UpdateProgress(UpdateFirmwareState.PlugAdapter, 0);

            //PlugAdapter
            var pathes = WaitAndGetHidDevicePathes("HID#VID_03F0&PID_099C&Col03"); //dongle

            //we need dongle hid device to upgrade it;
            if (pathes == null || pathes.Count == 0)
            {
                Logger.WriteLine(@"Can not find corresponding dongle device path for: Cloud2CoreWireless - " + _deviceId);
                return false;
            }

            UpdateProgress(UpdateFirmwareState.UpdatingAdapter, 110000);

            //A. upgrade dongle
            if (!this.UpdateDevice(AirohaSDK_3_3_1.AirohaDeviceType.DONGLE, 0x03f0, 0x099c, fwPath, "03F0099C.bin"))
            {
                UpdateProgress(UpdateFirmwareState.Failure, 0);
                return false;
            }

            UpdateProgress(UpdateFirmwareState.Success, 1000);

            return true;
        }

        /// <summary>
        /// Runs on the thread the SDK calls back on. PROGRESS notifications with numeric text are
        /// scaled by ten, so "37" reports 370, and non-numeric text is dropped. SUCCESS,
        /// DFU_SUCCESS and REBOOT are queued for WaitForSDKResponse; FAIL and TIMEOUT are queued
        /// too and then start SafeCloseSdk on a thread-pool task, so the callback returns without
        /// waiting for close. The other statuses are ignored.
        /// </summary>
        private void OnReceivedAirohaSDKResponse(AirohaSDK_3_3_1.StatusCode statusCode, AirohaSDK_3_3_1.MessageID msgID, string msg)
        {
            Logger.WriteLine($"StatusCode: {statusCode}, MsgID: {msgID}, Msg: {msg}");

            switch (statusCode)
            {
                case AirohaSDK_3_3_1.StatusCode.NOTIFY:
                    {
                        int progress = 0;
                        if (msgID == AirohaSDK_3_3_1.MessageID.PROGRESS && int.TryParse(msg, out progress))
                        {
                            progress = progress * 10;
                            UpdateProgress(UpdateFirmwareState.Normal, progress);
                        }
                    }
                    break;
                case AirohaSDK_3_3_1.StatusCode.SUCCESS:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);
                    }
                    break;
                case AirohaSDK_3_3_1.StatusCode.DFU_SUCCESS:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);
                    }
                    break;
                case AirohaSDK_3_3_1.StatusCode.REBOOT:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);
                    }
                    break;
                case AirohaSDK_3_3_1.StatusCode.TIMEOUT:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);

                        //invoke to do next: close()
                        Task.Run(() =>
                        {
                            SafeCloseSdk();
                        });
                    }
                    break;
                case AirohaSDK_3_3_1.StatusCode.FAIL:
                    {
                        NotifySDKResponse(statusCode, msgID, msg);

                        //invoke to do next: close()
                        Task.Run(() =>
                        {
                            SafeCloseSdk();
                        });
                    }
                    break;
                case AirohaSDK_3_3_1.StatusCode.CANCEL:
                case AirohaSDK_3_3_1.StatusCode.RECONNECT:
                case AirohaSDK_3_3_1.StatusCode.CONNECT:
                case AirohaSDK_3_3_1.StatusCode.DISCONNECT:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs one full SDK update and returns true only after all three waits succeed. A null
        /// type, zero IDs or empty paths return false before the SDK is touched. Each failure after
        /// initialize closes the SDK and clears the queue so the next call starts clean.
        /// </summary>
        private bool UpdateDevice(AirohaSDK_3_3_1.AirohaDeviceType? deviceType, UInt16 vid, UInt16 pid, string fwPath, string fwFile)
        {
            if (deviceType == null || vid == 0 || pid == 0 || string.IsNullOrEmpty(fwPath) || string.IsNullOrEmpty(fwFile))
            {
                return false;
            }
            // Drops responses left from an earlier run so they cannot satisfy this run's waits.
            this.CleanSdkResponseQueue();

            AirohaSDK_3_3_1.setConnectedDeviceType(deviceType.Value);

            Logger.WriteLine($"initialize: VID: {vid}, PID: {pid}, fwFile: {fwFile}");
            // A return of -1 means initialize failed; the one-second sleep follows either way.
            int ret = AirohaSDK_3_3_1.initialize(vid, pid);

            Thread.Sleep(1000);
            if (ret == -1)
            {
                Logger.WriteLine("Failed to initialize DFU lib.");
                this.CleanSdkResponseQueue();
                // _isSdkInitialized is still false here, so close is called directly instead of
                // through SafeCloseSdk.
                AirohaSDK_3_3_1.close();

                return false;
            }

            // From here SafeCloseSdk really closes, whether called below or from the FAIL or
            // TIMEOUT background task.
            lock (_sdkInitGuard)
            {
                _isSdkInitialized = true;
            }

            AirohaSDK_3_3_1.registerUpdateResultCallback(render);

            var filepath = Path.Combine(fwPath, fwFile);

            AirohaSDK_3_3_1.getProductCategory();

            //step 1
            //check dfu FW
            AirohaSDK_3_3_1.FotaPackageInformation fotaPackageInfo = new AirohaSDK_3_3_1.FotaPackageInformation();
            // Fills fotaPackageInfo from the image file before any request is sent.
            AirohaSDK_3_3_1.getDfuBinPackageInfo(filepath, out fotaPackageInfo);

            Logger.WriteLine("requestDFUInfo");
            // The query must be answered with SUCCESS and QUERY_DUAL_FOTA_INFO within three
            // seconds, or the update stops.
            AirohaSDK_3_3_1.requestDFUInfo();

            //wait for response
            if (!this.WaitForSDKResponse(AirohaSDK_3_3_1.StatusCode.SUCCESS, AirohaSDK_3_3_1.MessageID.QUERY_DUAL_FOTA_INFO, 3000))
            {
                Logger.WriteLine("Receive fail response or timeout exceeded.");
                this.CleanSdkResponseQueue();
                this.SafeCloseSdk();
                return false;
            }

            try
            {
                var version = System.Text.Encoding.Default.GetString(fotaPackageInfo.version.TakeWhile(x => x != 0).ToArray());
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Failed to parse fota package firmware version, Message: " + ex.Message);
            }

            //step 2
            AirohaSDK_3_3_1.setTargetDevice(AirohaSDK_3_3_1.AirohaCmdRecipient.LOCAL);
            AirohaSDK_3_3_1.setBatteryLevel(10);
            // Only the local device gets an image path; the partner path is set empty.
            AirohaSDK_3_3_1.setDfuAgentFilepath(filepath);
            AirohaSDK_3_3_1.setDfuPartnerFilepath("");

            //step 3
            Logger.WriteLine("startDataTransfer");
            // Passing -1 below gives this wait the six-minute default; the step continues only on
            // a REBOOT status carrying DFU_SUCCESS.
            AirohaSDK_3_3_1.startDataTransfer();

            //wait for response
            if (!this.WaitForSDKResponse(AirohaSDK_3_3_1.StatusCode.REBOOT, AirohaSDK_3_3_1.MessageID.DFU_SUCCESS, -1))
            {
                Logger.WriteLine("Receive fail response or timeout exceeded.");
                this.CleanSdkResponseQueue();
                this.SafeCloseSdk();
                return false;
            }

            //step 4
            Logger.WriteLine("applyNewFirmware");
            // The apply step continues only on the DFU_SUCCESS status paired with the DFU_FAIL
            // message ID, exactly as passed below; any FAIL or TIMEOUT status ends it.
            AirohaSDK_3_3_1.applyNewFirmware(0);

            //wait for response
            if (!this.WaitForSDKResponse(AirohaSDK_3_3_1.StatusCode.DFU_SUCCESS, AirohaSDK_3_3_1.MessageID.DFU_FAIL, -1))
            {
                Logger.WriteLine("Receive fail response or timeout exceeded.");
                this.CleanSdkResponseQueue();
                this.SafeCloseSdk();
                return false;
            }

            // Normal completion closes through the guard and clears anything queued during the
            // run.
            SafeCloseSdk();
            this.CleanSdkResponseQueue();

            return true;
        }

        /// <summary>
        /// Queues the SDK response.
        /// </summary>
        private void NotifySDKResponse(AirohaSDK_3_3_1.StatusCode statusCode, AirohaSDK_3_3_1.MessageID msgID, string msg)
        {
            _sdkResponseQueue.Enqueue(new Tuple<AirohaSDK_3_3_1.StatusCode, AirohaSDK_3_3_1.MessageID, string>(statusCode, msgID, msg));
            waitSdkResponseAutoResetEvent.Set(); //NotifySDKResponse
        }

        /// <summary>
        /// Wait for SDK response. Returns false on a fail or timeout response, or when the timeout is exceeded.
        /// </summary>
        private bool WaitForSDKResponse(AirohaSDK_3_3_1.StatusCode exceptedStatusCode, AirohaSDK_3_3_1.MessageID exceptedMsgID, int exceptedTimeoutInMilliseconds = -1)
        {
            // -1 selects the six-minute default and any other value is used as given; for example
            // 3000 puts the deadline three seconds from now.
            int waitingTimeout = DefaultResponseTimeout;
            if (exceptedTimeoutInMilliseconds != -1)
            {
                waitingTimeout = exceptedTimeoutInMilliseconds;
            }
            DateTime expiredTime = DateTime.Now.AddMilliseconds(waitingTimeout);
            bool isAnswered = false;
            // Each pass blocks only while the queue is empty, then takes one entry. A match on
            // both status and message ID returns true, a FAIL or TIMEOUT status returns false, and
            // any other entry is discarded while waiting goes on. If the deadline passes first,
            // false is returned.
            while (expiredTime >= DateTime.Now)
            {
                var remaining = expiredTime - DateTime.Now;
                // The event may still be signaled from an earlier Set; WaitOne then returns at
                // once and the loop just checks the queue again.
                if (this._sdkResponseQueue.IsEmpty && remaining > TimeSpan.Zero)
                    this.waitSdkResponseAutoResetEvent.WaitOne(remaining); //WaitForSDKResponse
                this._sdkResponseQueue.TryDequeue(out Tuple<AirohaSDK_3_3_1.StatusCode, AirohaSDK_3_3_1.MessageID, string> tuple);
                if (tuple != null)
                {
                    Logger.WriteLine($"WaitForSDKResponse: {tuple.Item1}, {tuple.Item2}, {tuple.Item3}");
                    if (exceptedStatusCode == tuple.Item1 && exceptedMsgID == tuple.Item2)
                    {
                        isAnswered = true;
                        break;
                    }
                    else if (tuple.Item1 == AirohaSDK_3_3_1.StatusCode.FAIL
                        || tuple.Item1 == AirohaSDK_3_3_1.StatusCode.TIMEOUT)
                    {
                        isAnswered = false;
                        break;
                    }
                }
            }
            return isAnswered;
        }

        /// <summary>
        /// Wait for hid devices.
        /// </summary>
        private List<string> WaitAndGetHidDevicePathes(params string[] patterns)
        {
            // Polls every 500 ms until a path appears or six minutes pass, so the returned list
            // can be empty.
            DateTime expiredTime = DateTime.Now.AddMilliseconds(RalphieUpdater.DefaultResponseTimeout);
            var pathes = HidDevice.FindHidDevice(patterns);
            if (pathes.Count == 0)
            {
                while (pathes.Count == 0 && expiredTime >= DateTime.Now)
                {
                    System.Threading.Thread.Sleep(500);
                    pathes = HidDevice.FindHidDevice(patterns);
                }
            }
            return pathes;
        }

        /// <summary>
        /// Removes entries until the queue reports empty; the event's state is left unchanged.
        /// </summary>
        private void CleanSdkResponseQueue()
        {
            do
            {
                var result = this._sdkResponseQueue.TryDequeue(out var _);
                if (result == false)
                {
                    break;
                }
            }
            while (true);
        }

        private void UpdateProgress(UpdateFirmwareState state, int progress)
        {
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Headset_Cloud2CoreWireless, state, progress);
        }

        /// <summary>
        /// The lock and flag keep close to at most one call per initialize even if the update path
        /// and a background close overlap.
        /// </summary>
        private void SafeCloseSdk()
        {
            lock (_sdkInitGuard)
            {
                if (this._isSdkInitialized)
                {
                    this._isSdkInitialized = false;
                    Logger.WriteLine("close");
                    AirohaSDK_3_3_1.close();
                }
            }
        }
    }
}
