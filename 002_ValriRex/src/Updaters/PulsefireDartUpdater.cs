/*
 * Drives firmware updates through the native FWUpdater.dll. UpdateFirmware looks for USB and
 * adapter HID devices. When only the USB device is present it flashes that alone. Otherwise it
 * flashes the adapter's two images, in an order chosen from the product IDs it sees, then waits
 * for the USB device and flashes it. Each FWU_Update call reports back through OnUpdateProgress,
 * which scales the progress and forwards it to SelviTecCenter.Center.Updater under one device
 * model. _updatingPulsefireDartState records the running stage and appears only in console output,
 * and the waits between stages use Thread.Sleep on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ValriRex.Devices;
using static ValriRex.Devices.SelviTecCenter;

namespace ValriRex.Updaters
{
    public class PulsefireDartUpdater
    {
        /// <summary>
        /// Signature of the callback the native updater invokes; every call made here passes
        /// OnUpdateProgress for it.
        /// </summary>
        public delegate void PulsefireDartUpdateProgressHandler(int state, int progress);
        /// <summary>
        /// These patterns, with alternation, are handed to HidDevice.FindHidDevice; UpdateAdapter
        /// tells the three adapter product IDs apart by substring tests on the returned paths.
        /// </summary>
        private const string PATTERN_USB = @"vid_0951&pid_(16e2|16f8)";
        private const string PATTERN_ADAPTER = @"vid_0951&pid_(16e1|16f7|7010)";

        /// <summary>
        /// Stage tag for logging: 0 is standalone USB, 1 the first adapter image, 2 the second
        /// adapter image, 3 USB after the adapter.
        /// </summary>
        private int _updatingPulsefireDartState = 0;
        private SelviTecDeviceModel updateModel = SelviTecDeviceModel.MousePulsefireDart;

        [DllImport("FWUpdater.dll")]
        public static extern bool FWU_Update([MarshalAs(UnmanagedType.LPTStr)] string fwPath, PulsefireDartUpdateProgressHandler handler);

        [DllImport("FWUpdater.dll")]
        public static extern uint FWU_Get_FW_ErrorCode();

        /// <summary>
        /// Multiplies the native progress by 10, so 45 becomes 450, onto the scale on which success
        /// is reported as 1000. States 8 to 10 are pinned to 1000, and states above 10 are only
        /// logged, not forwarded.
        /// </summary>
        private void OnUpdateProgress(int state, int progress)
        {
            int p = progress * 10;
            UpdateFirmwareState updatingState = UpdateFirmwareState.Updating;

            if (state <= 10)
            {
                if (state >= 8)
                {
                    p = 1000;
                }
                UpdateProgress(updatingState, p);
            }

            Console.WriteLine("{0}:{1} {2}", _updatingPulsefireDartState, state, p);
        }

        private void UpdateProgress(UpdateFirmwareState state, int progress)
        {
            SelviTecCenter.Center.Updater.OnUpdating(updateModel, state, progress);
        }

        private bool UpdateUSB(string fwPath, bool standalone)
        {
            bool bSuccess = false;
            // The USB image name is fixed, so fwPath must be the folder that holds it.
            string path = Path.Combine(fwPath, "095116E2.sfw");

            if (standalone)
            {
                // UpdateFirmware has already found the USB device on this path, so flashing starts
                // at once.
                _updatingPulsefireDartState = 0;
                bSuccess = FWU_Update(path, OnUpdateProgress);
            }
            else
            {
                _updatingPulsefireDartState = 3;
                // After the adapter update the USB device may not be attached yet. This polls once
                // a second with no limit, reporting PlugProduct each time, until PATTERN_USB
                // matches.
                List<string> deviceList = HidDevice.FindHidDevice(PATTERN_USB);
                while (deviceList.Count == 0)
                {
                    UpdateProgress(UpdateFirmwareState.PlugProduct, 330000);
                    System.Threading.Thread.Sleep(1000);
                    deviceList = HidDevice.FindHidDevice(PATTERN_USB);
                }
                UpdateProgress(UpdateFirmwareState.UpdatingProduct, 330000);
                bSuccess = FWU_Update(path, OnUpdateProgress);
                uint nError = FWU_Get_FW_ErrorCode();
            }

            return bSuccess;
        }

        private bool UpdateAdapter(string fwPath, List<string> devices)
        {
            bool bSuccess = false;
            _updatingPulsefireDartState = 1;
            UpdateProgress(UpdateFirmwareState.UpdatingAdapter, 130000);
            string path;
            uint nError;
            // Chooses the flashing order. An ID containing 16e1 or 16f7 gets the RF image first
            // and the MCU image second. Otherwise an ID containing 7010 gets MCU first and RF
            // second. The tests are case-insensitive substring checks, and this first branch wins
            // when both kinds are present.
            if (!string.IsNullOrEmpty(devices.FirstOrDefault(o =>
                o.IndexOf("16e1", StringComparison.OrdinalIgnoreCase) > -1 || o.IndexOf("16f7", StringComparison.OrdinalIgnoreCase) > -1)))
            {
                path = Path.Combine(fwPath, "095116E1RF.sfw");
                Console.WriteLine("Updating RF");
                if (FWU_Update(path, OnUpdateProgress))
                {
                    // After the first image the adapter gets 3 s, then is rescanned up to 10 times
                    // at 1 s intervals. Only a path containing 16e1 counts, so about 13 s without
                    // it ends the update with false.
                    System.Threading.Thread.Sleep(3000);

                    Console.WriteLine("Scanning Pulsefire Dart 16E1...");
                    bSuccess = false;
                    for (int i = 0; i < 10; ++i)
                    {
                        devices = HidDevice.FindHidDevice(PATTERN_ADAPTER);
                        if (devices.FirstOrDefault(o => o.IndexOf("16e1", StringComparison.OrdinalIgnoreCase) > -1) != null)
                        {
                            Console.WriteLine("Found Pulsefire Dart.");
                            bSuccess = true;
                            break;
                        }

                        System.Threading.Thread.Sleep(1000);
                    }
                    if (bSuccess)
                    {
                        path = Path.Combine(fwPath, "095116E1MCU.sfw");
                        Console.WriteLine("Updating MCU...");
                        // Stage 2 marks the second adapter image; its result alone decides the
                        // return value.
                        _updatingPulsefireDartState = 2;
                        UpdateProgress(UpdateFirmwareState.UpdatingAdapter, 230000);
                        bSuccess = FWU_Update(path, OnUpdateProgress);
                        if (!bSuccess)
                        {
                            nError = FWU_Get_FW_ErrorCode();
                        }
                    }
                }
                else
                {
                    nError = FWU_Get_FW_ErrorCode();
                    Console.WriteLine("Failed to update pulsefire dart firmware! Error Code: 0x{0:X}", nError);
                }
            }
            else if (devices.FirstOrDefault(o => o.IndexOf("7010", StringComparison.OrdinalIgnoreCase) > -1) != null)
            {
                // Same wait-and-rescan sequence as the branch above, with the two images swapped.
                path = Path.Combine(fwPath, "095116E1MCU.sfw");
                Console.WriteLine("Updating MCU...", path);
                if (FWU_Update(path, OnUpdateProgress))
                {
                    System.Threading.Thread.Sleep(3000);

                    Console.WriteLine("Scanning Pulsefire Dart 16E1...");
                    bSuccess = false;
                    for (int i = 0; i < 10; ++i)
                    {
                        devices = HidDevice.FindHidDevice(PATTERN_ADAPTER);
                        if (devices.FirstOrDefault(o => o.IndexOf("16e1", StringComparison.OrdinalIgnoreCase) > -1) != null)
                        {
                            Console.WriteLine("Found Pulsefire Dart.");
                            bSuccess = true;
                            break;
                        }

                        System.Threading.Thread.Sleep(1000);
                    }
                    if (bSuccess)
                    {
                        path = Path.Combine(fwPath, "095116E1RF.sfw");
                        Console.WriteLine("Updating RF", path);
                        _updatingPulsefireDartState = 2;

                        UpdateProgress(UpdateFirmwareState.UpdatingAdapter, 230000);
                        bSuccess = FWU_Update(path, OnUpdateProgress);
                        if (!bSuccess)
                        {
                            nError = FWU_Get_FW_ErrorCode();
                        }
                    }
                }
                else
                {
                    nError = FWU_Get_FW_ErrorCode();
                    Console.WriteLine("Failed to update pulsefire dart firmware! Error Code: 0x{0:X}", nError);
                }
            }
            else
            {
                // No adapter ID matched. UpdateFirmware also lands here when neither pattern finds
                // any device.
                Console.WriteLine("Failed to update pulsefire dart firmware! Could not find 16F7 16E1 7010");
            }

            return bSuccess;
        }

        public bool UpdateFirmware(string fwPath)
        {
            bool success = false;
            List<string> usbDevices = HidDevice.FindHidDevice(PATTERN_USB);
            List<string> adapterDevices = HidDevice.FindHidDevice(PATTERN_ADAPTER);

            // Only a lone USB device takes the standalone path. Any adapter present, or no device
            // at all, goes through UpdateAdapter, and the USB step runs only if that succeeds.
            if (adapterDevices.Count == 0 && usbDevices.Count > 0)
            {
                success = UpdateUSB(fwPath, true);
            }
            else
            {
                success = UpdateAdapter(fwPath, adapterDevices);
                if (success)
                {
                    success = UpdateUSB(fwPath, false);
                }
            }

            // The final Success or Failure is reported once here, so the helpers report only
            // intermediate stages.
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
