/*
 * Updates firmware on a wireless mouse and its USB receiver by driving a native updater library,
 * then scanning for the re-enumerated HID interface and sending it a fixed short report sequence.
 * UpdateFirmware picks one of three flows from the target given at construction: receiver then
 * mouse, receiver only, or mouse only. Each flow finds devices by vendor and product pattern,
 * calls FWU_Update with OnUpdateProgress as the progress callback, and polls for the device after
 * flashing. Progress goes to the shared updater center under the mouse model, and UpdateFirmware
 * sends the final Success or Failure state.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ValriRex.Updaters
{
    public class PulsefireHasteWirelessUpdater
    {
        /// <summary>
        /// Selects which flow UpdateFirmware runs; Both does the receiver first and then waits for
        /// the mouse.
        /// </summary>
        public enum UpdateTarget
        {
            Both,
            Dongle,
            Mouse
        }

        /// <summary>
        /// Signature of the progress callback handed to FWU_Update; OnUpdateProgress scales and
        /// filters its values before forwarding them.
        /// </summary>
        public delegate void PulsefireHasteWirelessUpdateProgressHandler(int state, int progress);

        /// <summary>
        /// Patterns for the mouse's own USB IDs and for the receiver; each accepts two product IDs.
        /// </summary>
        private const string PATTERN_USB = "vid_03F0&pid_(048E|058E)";
        private const string PATTERN_ADAPTER = "vid_03F0&pid_(028E|038E)";

        /// <summary>
        /// Fixed at construction; UpdateFirmware switches on it.
        /// </summary>
        private readonly UpdateTarget updateTarget;

        /// <summary>
        /// 0: none
        /// 1: update dongle
        /// 2: update mouse
        /// </summary>
        private int _updatingState = 0;

        /// <summary>
        /// Native flashing entry point returning false on failure; UpdateDongle reads
        /// FWU_Get_FW_ErrorCode after a false return and logs it in hex.
        /// </summary>
        [DllImport("HasteWirelessUpdater\\FWUpdater.dll")]
        public static extern bool FWU_Update([MarshalAs(UnmanagedType.LPTStr)]  string fwPath, PulsefireHasteWirelessUpdateProgressHandler handler);

        [DllImport("HasteWirelessUpdater\\FWUpdater.dll")]
        public static extern uint FWU_Get_FW_ErrorCode();

        public PulsefireHasteWirelessUpdater(UpdateTarget updateTarget)
        {
            this.updateTarget = updateTarget;
        }

        /// <summary>
        /// Converts native progress to the center's scale by multiplying by ten, and forces 1000
        /// for states 8 to 10. For example state 3 with progress 45 reports 450, state 9 reports
        /// 1000 whatever its progress, and state 11 is not forwarded but is still printed to the
        /// console together with _updatingState.
        /// </summary>
        private void OnUpdateProgress(int state, int progress)
        {
            int progressPercentage = progress * 10;
            var newState = UpdateFirmwareState.Updating;

            if (state <= 10)
            {
                if (state >= 8)
                {
                    progressPercentage = 1000;
                }
                UpdateProgress(newState, progressPercentage);
            }

            Console.WriteLine($"{_updatingState}:{state} {progressPercentage}");
        }

        /// <summary>
        /// Every progress report in this class goes through here, tagged with the Pulsefire Haste
        /// Wireless model.
        /// </summary>
        private void UpdateProgress(UpdateFirmwareState state, int progress)
        {
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.MousePulsefireHasteWireless, state, progress);
        }

        /// <summary>
        /// 1. find adapter only
        /// 2. update adapter
        /// 3. plug mouse
        /// 4. update mouse
        /// </summary>
        private bool Both(string fwPath)
        {
            // Marks the receiver phase; _updatingState is read only by the console trace in
            // OnUpdateProgress.
            _updatingState = 1;

            UpdateProgress(UpdateFirmwareState.UpdatingAdapter, 120000);

            // Only the receiver pattern is searched; UpdateDongle returns false without flashing
            // if no receiver path is in this list.
            List<string> devices = HidDevice.FindHidDevice(PATTERN_ADAPTER);
            var success = UpdateDongle(fwPath, devices);
            if (!success)
            {
                return false;
            }

            // wait mouse plugin

            _updatingState = 2;

            UpdateProgress(UpdateFirmwareState.PlugProductWithPic, 220000);

            devices = HidDevice.FindHidDevice(PATTERN_USB);
            // Polls once a second with no upper limit, so this call blocks until the mouse appears
            // on USB.
            while (devices.Count == 0)
            {
                Thread.Sleep(1000);
                devices = HidDevice.FindHidDevice(PATTERN_USB);
            }

            UpdateProgress(UpdateFirmwareState.UpdatingProduct, 220000);

            // Returns the mouse result directly, so a receiver success followed by a mouse failure
            // still yields false.
            return UpdateMouse(fwPath, devices);
        }

        /// <summary>
        /// Searches for the receiver once without waiting, so it must already be plugged in.
        /// </summary>
        private bool OnlyDongle(string fwPath)
        {
            // no instruction to plug adapter
            UpdateProgress(UpdateFirmwareState.OnlyUpdateAdapter, 0);

            var devices = HidDevice.FindHidDevice(PATTERN_ADAPTER);
            return UpdateDongle(fwPath, devices);
        }

        private bool OnlyMouse(string fwPath)
        {
            // Searches once before showing the plug prompt, so an already connected mouse skips
            // the wait loop.
            var devices = HidDevice.FindHidDevice(PATTERN_USB);
            UpdateProgress(UpdateFirmwareState.PlugProductWithPic, 0);

            // wait mouse plugin
            while (devices.Count == 0)
            {
                Thread.Sleep(1000);
                devices = HidDevice.FindHidDevice(PATTERN_USB);
            }

            UpdateProgress(UpdateFirmwareState.OnlyUpdateProduct, 0);

            return UpdateMouse(fwPath, devices);
        }

        /// <summary>
        /// Returns true only when flashing succeeds and the receiver's MI_02 interface shows up
        /// again within ten scans one second apart, after which a fixed report sequence is sent and
        /// six more seconds pass. No matching receiver, a false return from FWU_Update, or no
        /// re-enumerated interface each log a message and return false.
        /// </summary>
        private bool UpdateDongle(string fwPath, List<string> devices)
        {
            bool success = false;

            // Requires an entry containing either receiver product ID, compared
            // case-insensitively.
            if (!string.IsNullOrEmpty(devices.FirstOrDefault(o => o.IndexOf("028E", StringComparison.OrdinalIgnoreCase) > -1 || o.IndexOf("038E", StringComparison.OrdinalIgnoreCase) > -1)))
            {
                // The receiver image name is fixed; fwPath only supplies the folder.
                var filepath = System.IO.Path.Combine(fwPath, "03F0028EMCU.sfw");
                Logger.WriteLine("Updating RF");
                if (FWU_Update(filepath, OnUpdateProgress))
                {
                    // Gives the receiver three seconds before the first rescan.
                    Thread.Sleep(3000);

                    Logger.WriteLine("Scanning Pulsefire Haste Wireless 028E...");

                    success = false;

                    // Up to ten attempts one second apart, so about ten seconds of scanning after
                    // the first three-second pause.
                    for (int i = 0; i < 10; i++)
                    {
                        devices = HidDevice.FindHidDevice("HID#VID_03F0&PID_028E&MI_02");

                        if (devices.FirstOrDefault(o => o.IndexOf("028E", StringComparison.OrdinalIgnoreCase) > -1) != null)
                        {
                            Logger.WriteLine("Found Pulsefire Haste Wireless Dongle.");
                            // start
                            using (var device = new HidDevice(devices[0], 0xC0000000u, 0x80000000u))
                            {
                                // Writes three output reports to the first found path: a fixed
                                // command, a query whose input report is read back and logged in
                                // hex, and a closing command. The buffer is zeroed between reports
                                // so no bytes of the previous command carry over, and the ten
                                // millisecond pauses space the writes.
                                var outputReport = device.CreateOutputReportBuffer();
                                outputReport[1] = 0xA0;
                                outputReport[2] = 0xEA;
                                outputReport[3] = 0x5A;
                                outputReport[4] = 0xA5;
                                device.SetOutputReport(outputReport);
                                Thread.Sleep(10);
                                Utils.ZeroBuffer(outputReport);

                                outputReport[1] = 0xA2;
                                outputReport[2] = 0x10;
                                device.SetOutputReport(outputReport);
                                Thread.Sleep(10);
                                var response = device.GetInputReport();
                                string input = Utils.BytesToHex(response);
                                Logger.WriteLine("Input: " + input);
                                Utils.ZeroBuffer(outputReport);

                                outputReport[1] = 0xA0;
                                outputReport[2] = 0xDA; //disable
                                outputReport[3] = 0x5A;
                                outputReport[4] = 0xA5;
                                device.SetOutputReport(outputReport);
                            }

                            // Waits six seconds after the sequence before counting the update as
                            // done.
                            Thread.Sleep(6000);

                            success = true;

                            break;
                        }

                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    // Reads the native error code only after a failed flash.
                    uint errCode = FWU_Get_FW_ErrorCode();
                    Logger.WriteLine($"Failed to update pulsefire dart firmware! Error Code: 0x{errCode:X}");
                }
            }
            else
            {
                Logger.WriteLine("Failed to update pulsefire dart firmware! Could not find 16F7 16E1 7010");
            }

            return success;
        }

        /// <summary>
        /// Follows the same scan, report sequence and timing as UpdateDongle, but with the mouse
        /// image and the mouse interface, and with console output for its progress messages.
        /// </summary>
        private bool UpdateMouse(string fwPath, List<string> devices)
        {
            bool success = false;

            success = FWU_Update(System.IO.Path.Combine(fwPath, "03F0048E.sfw"), OnUpdateProgress);
            FWU_Get_FW_ErrorCode();

            if (success)
            {
                Thread.Sleep(3000);
                Console.WriteLine("Scanning Pulsefire Haste Wireless 048E...");

                success = false;

                for (int i = 0; i < 10; i++)
                {
                    // After flashing, only the 048E MI_02 interface is looked for.
                    devices = HidDevice.FindHidDevice("HID#VID_03F0&PID_048E&MI_02");

                    if (devices.FirstOrDefault(o => o.IndexOf("048E", StringComparison.OrdinalIgnoreCase) > -1) != null)
                    {
                        Console.WriteLine("Found Pulsefire Haste Wireless Mouse.");
                        // start
                        using (var device = new HidDevice(devices[0], 0xC0000000u, 0x80000000u))
                        {
                            var outputReport = device.CreateOutputReportBuffer();
                            outputReport[1] = 0xA0;
                            outputReport[2] = 0xEA;
                            outputReport[3] = 0x5A;
                            outputReport[4] = 0xA5;
                            device.SetOutputReport(outputReport);
                            Thread.Sleep(10);
                            Utils.ZeroBuffer(outputReport);

                            outputReport[1] = 0xA2;
                            outputReport[2] = 0x10;
                            device.SetOutputReport(outputReport);
                            Thread.Sleep(10);
                            var response = device.GetInputReport();
                            string input = Utils.BytesToHex(response);
                            Logger.WriteLine("Input: " + input);
                            Utils.ZeroBuffer(outputReport);

                            outputReport[1] = 0xA0;
                            outputReport[2] = 0xDA; //disable
                            outputReport[3] = 0x5A;
                            outputReport[4] = 0xA5;
                            device.SetOutputReport(outputReport);
                        }

                        Thread.Sleep(6000);

                        success = true;

                        break;
                    }

                    Thread.Sleep(1000);
                }
            }

            return success;
        }

        /// <summary>
        /// Public entry point: runs the flow chosen at construction, then reports Success with 1000
        /// or Failure with 0. A target value outside the three enum members leaves success false
        /// and reports Failure.
        /// </summary>
        public bool UpdateFirmware(string fwPath)
        {
            var success = false;
            Console.WriteLine($"Start to update: {updateTarget}");

            switch (updateTarget)
            {
                case UpdateTarget.Both:
                    success = Both(fwPath);
                    break;
                case UpdateTarget.Dongle:
                    success = OnlyDongle(fwPath);
                    break;
                case UpdateTarget.Mouse:
                    success = OnlyMouse(fwPath);
                    break;
            }

            if (success)
            {
                UpdateProgress(UpdateFirmwareState.Success, 1000);
            }
            else
            {
                UpdateProgress(UpdateFirmwareState.Failure, 0);
            }

            return success;
        }
    }
}
