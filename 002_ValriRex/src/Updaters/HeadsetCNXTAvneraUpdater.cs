/*
 * Runs a headset update across up to three targets in order: a device matched by cnxtHidPattern,
 * flashed with SynaCapeUpdater, then an Avnera host and an Avnera client, each flashed with
 * AvneraUpdater. Update finds whichever adapter form is connected and compares the CNXT and client
 * devices' reported versions with targets parsed from the versions string. It skips the host stage
 * when that target is 0.0.0.0. When a stage needs hardware plugged or replugged, it reports a
 * prompt state and polls HID enumeration until the expected device appears. Progress from both
 * updater kinds reaches SelviTecCenter.Center.Updater.OnUpdating through UpdateProgress, and the
 * int result is 0 on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Updaters
{
    public class HeadsetCNXTAvneraUpdater : ISynFwUpgradeCallbacks
    {
        /// <summary>
        /// Set by Update's model switch and passed to SynaCapeUpdater.Initialize; it stays 0 for
        /// any model the switch does not list.
        /// </summary>
        private ushort productId;


        private string fwPath;

        private SelviTecDeviceModel updateModel;
        private Version cnxtVersion;
        private Version avneraHostVersion;
        private Version avneraClientVersion;


        public HeadsetCNXTAvneraUpdater(SelviTecDeviceModel model, string fwPath,string versions)
        {
            updateModel = model;
            this.fwPath = fwPath;
            var versionStrings = versions.Split('|');
            if(versionStrings.Length == 3)
            {
                cnxtVersion = new Version(versionStrings[0]);
                avneraHostVersion = new Version(versionStrings[1]);
                avneraClientVersion = new Version(versionStrings[2]);
            }
            else
            {
                cnxtVersion = new Version();
                avneraHostVersion = new Version();
                avneraClientVersion = new Version();
            }
            
        }

        private void UpdateProgress(UpdateFirmwareState state, int progress)
        {
            SelviTecCenter.Center.Updater.OnUpdating(updateModel, state, progress);
        }

        /// <summary>
        /// Encodes the step number into the progress argument: step 1 sends (1 × 10 + 3) × 10000 =
        /// 130000 and step 2 sends 230000, far above the 0–1000 range used for real progress.
        /// </summary>
        private void ShowConnectDeviceDialog(UpdateFirmwareState state, int step)
        {
            UpdateProgress(state, (step * 10 + 3) * 10000);
        }

        private void ShowUpdateProgressAsync(int progress)
        {
            UpdateProgress(UpdateFirmwareState.Normal, progress);
        }

        private void ShowUpdateFinishedAsync(int progress)
        {
            UpdateProgress(UpdateFirmwareState.Success, 1000);
        }

        /// <summary>
        /// Renders the 16-bit value as four uppercase hex digits and turns each digit into one
        /// Version component, so 0x0123 becomes "0123" and then 0.1.2.3. The X04 format pads small
        /// values, so 0x0007 becomes 0.0.0.7.
        /// </summary>
        private Version GetVersion(ushort version)
        {
            string versionString = String.Format("{0:X04}", version);
            versionString = versionString.Substring(0, 1) + "." + versionString.Substring(1, 1) + "." + versionString.Substring(2, 1) + "." + versionString.Substring(3, 1);

            return new Version(versionString);
        }

        /// <returns>0 if all success, -1 if the host image is missing, -2 if the client image is missing, otherwise a non-zero error code</returns>
        public int Update()
        {
            // Each stage overwrites ret with its own result, and a throw before any stage sets it
            // still leaves a failure code.
            int ret = -1;

            // Becomes true as soon as the first device found is the CNXT device, whether or not it
            // needed flashing. The last stage reads it to know that the CNXT device was already
            // handled.
            bool isCNXTUpdated = false;

            // Counts stages for the prompt value that ShowConnectDeviceDialog encodes, and rises
            // by one after each stage that runs or is skipped.
            int step = 1;

            string avneraHostFilename = "";
            string avneraClientFilename = "";

            ushort avneraHostPid = 0x0;
            ushort avneraClientPid = 0x0;

            string cnxtHidPattern = "";
            string avneraHostHidPattern1 = "";
            string avneraHostHidPattern2 = "";

            string avneraClientHidPattern1 = "";
            string avneraClientHidPattern2 = "";

            string avneraFilename = "";

            bool cnxtUpdateRequired = true;
            bool avneraHostUpdateRequired = true;
            bool avneraClientUpdateRequired = true;

            List<string> devices = null;

            // Only these two models set the ids, file names and patterns, and any other model
            // keeps the empty strings. With an empty host file name, Path.Combine returns fwPath
            // itself, File.Exists is false for a folder, and Update ends with -1.
            switch (updateModel)
            {
                case SelviTecDeviceModel.Headset_CloudFlightS:
                    avneraHostPid = 0x16EF;
                    avneraClientPid = 0x16EB;
                    avneraHostFilename = "AvneraFlightSHost.bin";
                    avneraClientFilename = "AvneraFlightSClient.bin";
                    cnxtHidPattern = "VID_0951&PID_16EA&MI_05&col03";
                    avneraHostHidPattern1 = "VID_0951&PID_16EF&col04";
                    avneraHostHidPattern2 = "VID_170D&PID_0100";
                    avneraClientHidPattern1 = "VID_0951&PID_16EB&col02";
                    avneraClientHidPattern2 = "VID_170D&PID_0101";
                    avneraFilename = "095116EA.sfs";
                    productId = 0x16EA;
                    break;
                case SelviTecDeviceModel.Headset_CloudIIWireless:
                    avneraHostPid = 0x1717;
                    avneraClientPid = 0x1719;
                    avneraHostFilename = "AvneraIIWirelessHost.bin";
                    avneraClientFilename = "AvneraIIWirelessClient.bin";
                    cnxtHidPattern = "VID_0951&PID_1718&MI_03&col03";
                    avneraHostHidPattern1 = "VID_0951&PID_1717&col04";
                    avneraHostHidPattern2 = "VID_170D&PID_0100";
                    avneraClientHidPattern1 = "VID_0951&PID_1719&col02";
                    avneraClientHidPattern2 = "VID_170D&PID_0101";
                    avneraFilename = "09511718.sfs";
                    productId = 0x1718;
                    break;
            }

            Version version;
            try
            {
                byte[] avneraHost = null;
                byte[] avneraClient = null;
                string fileName = null;

                // Sixteen-byte output report sent to the CNXT device before the host stage. After
                // sending it, the code waits for a device matching avneraHostHidPattern1.
                byte[] data =
                {
                    0x06, 0x00, 0x0D, 0x00,
                    0xA0, 0x01, 0x00, 0x68,
                    0x4A, 0x8E, 0x10, 0x00,
                    0x00, 0x00, 0x01, 0x00
                };

                AvneraUpdater updater = null;

                // Both images are loaded before any device is touched, so a missing file ends the
                // update with -1 or -2 without prompting the user.
                fileName = Path.Combine(fwPath, avneraHostFilename);
                if (File.Exists(fileName))
                {
                    avneraHost = File.ReadAllBytes(fileName);
                }
                else
                {
                    ret = -1;
                    throw new Exception();
                }
                fileName = Path.Combine(fwPath, avneraClientFilename);
                if (File.Exists(fileName))
                {
                    avneraClient = File.ReadAllBytes(fileName);
                }
                else
                {
                    ret = -2;
                    throw new Exception();
                }

                avneraHostUpdateRequired = !avneraHostVersion.Equals(new Version(0, 0, 0, 0));
                //Step 1: Find CNXT Device or Avnera Device
                devices = HidDevice.FindHidDevice(new string[] { "(" + cnxtHidPattern + ")|(" + avneraHostHidPattern1 + ")|(" + avneraHostHidPattern2 + ")" });

                // With no match, the user is asked to plug in the adapter and the search repeats
                // every second until exactly one device matches. If one or more devices already
                // match, devices[0] is used as is.
                if (devices.Count == 0)
                {
                    ShowConnectDeviceDialog(UpdateFirmwareState.PlugAdapter, step);
                    while (devices.Count != 1)
                    {
                        Thread.Sleep(1000);
                        devices = HidDevice.FindHidDevice(new string[] { "(" + cnxtHidPattern + ")|(" + avneraHostHidPattern1 + ")|(" + avneraHostHidPattern2 + ")" });
                    }
                }

                // devices[0] decides the branch. A CNXT match runs the CNXT stage first and may
                // switch the device over to the host. A host match goes straight to the host stage
                // and leaves the CNXT stage for the end.
                if (Utils.IsCultureInvariantMatch(devices[0], new string[] { cnxtHidPattern }))
                {
                    // check Cnxt Version
                    using (HidDevice device = new HidDevice(devices[0], 0xC0000000, 0x80000000))
                    {
                        version = GetVersion(device.Version);
                        Console.WriteLine(String.Format("Check Version {0}  {1}", device.Version, cnxtVersion ));
                    }
                    isCNXTUpdated = true;

                    ShowConnectDeviceDialog(UpdateFirmwareState.UpdatingAdapter, step);
                    cnxtUpdateRequired = version.CompareTo(cnxtVersion) < 0;
                    if (cnxtUpdateRequired)
                    {
                        // Calls run in this order: Initialize with 0x951, productId and the .sfs
                        // image; SetCallbacks with this object so OnSynaProgress receives
                        // progress; ConnectDevice; Upgrade; DisconnectDevice. A nonzero result
                        // from Initialize or ConnectDevice becomes -1, while Upgrade's own code is
                        // kept.
                        using (var synaCapeUpdater = new SynaCapeUpdater())
                        {
                            fileName = Path.Combine(fwPath, avneraFilename);
                            ret = synaCapeUpdater.Initialize(0x951, productId, fileName);
                            if (ret == 0)
                            {
                                synaCapeUpdater.SetCallbacks(this);
                            }
                            else
                            {
                                Console.WriteLine("Failed to initialize {0:X4}", productId);
                                ret = -1;
                                throw new Exception();
                            }
                            ret = synaCapeUpdater.ConnectDevice();
                            if (ret != 0)
                            {
                                Console.WriteLine("Failed to connect device");
                                ret = -1;
                                throw new Exception();
                            }

                            ret = synaCapeUpdater.Upgrade();
                            synaCapeUpdater.DisconnectDevice();
                        }
                    }
                    else
                    {
                        ret = 0;
                    }
                    step++;

                    if (ret != 0)
                    {
                        throw new Exception();
                    }

                    // After flashing, the user is asked to replug. The loop first waits until no
                    // CNXT device is enumerated, then waits for exactly one adapter in either form
                    // to return.
                    if (cnxtUpdateRequired)
                    {
                        devices = HidDevice.FindHidDevice(new string[] { cnxtHidPattern });
                        ShowConnectDeviceDialog(UpdateFirmwareState.ReplugAdapter, step);
                        while (devices.Count > 0)
                        {
                            Thread.Sleep(500);
                            devices = HidDevice.FindHidDevice(new string[] { cnxtHidPattern });
                        }

                        devices = HidDevice.FindHidDevice(new string[] { "(" + cnxtHidPattern + ")|(" + avneraHostHidPattern1 + ")|(" + avneraHostHidPattern2 + ")" });
                        if (devices.Count == 0)
                        {
                            ShowConnectDeviceDialog(UpdateFirmwareState.PlugAdapter, step);
                            while(devices.Count != 1)
                            {
                                Thread.Sleep(500);
                                devices = HidDevice.FindHidDevice(new string[] { "(" + cnxtHidPattern + ")|(" + avneraHostHidPattern1 + ")|(" + avneraHostHidPattern2 + ")" });
                            }
                        }
                    }

                    // Runs only when the host stage will run and the adapter still appears as the
                    // CNXT device. After a 1 s pause the data report is sent, then enumeration is
                    // polled every 500 ms until exactly one device matches avneraHostHidPattern1.
                    if (avneraHostUpdateRequired && Utils.IsCultureInvariantMatch(devices[0], new string[] { cnxtHidPattern }))
                    {
                        Thread.Sleep(1000);
                        using (HidDevice device = new HidDevice(devices[0], 0xC0000000, 0x80000000)) {
                            Console.WriteLine("Enter Avnera");

                            device.SetOutputReport(data);
                        }
                        devices.Clear();
                        while (devices.Count != 1)
                        {
                            Thread.Sleep(500);
                            devices = HidDevice.FindHidDevice(new string[] { avneraHostHidPattern1 });
                        }
                    }
                }


                // The host version is only read and logged, since the update decision was already
                // made from avneraHostVersion.
                if (avneraHostUpdateRequired)
                {
                    using (HidDevice device = new HidDevice(devices[0], 0xC0000000, 0x80000000))
                    {
                        version = GetVersion(device.Version);
                        Console.WriteLine(String.Format("Check avnera host version {0}  {1}", device.Version, avneraHostVersion));
                    }
                }
                // Constructed with true for the host here and with false for the client below.
                updater = new AvneraUpdater(true, avneraHostPid, avneraHostHidPattern1, avneraHostHidPattern2);

                if (updater == null)
                {
                    ret = -2;
                    throw new Exception();
                }

                ShowConnectDeviceDialog(UpdateFirmwareState.UpdatingAdapter, step);
                // ProgressChanged is subscribed only while Update runs and is removed right after,
                // so the handler does not stay attached to this updater.
                if (avneraHostUpdateRequired)
                {
                    updater.ProgressChanged += Host_ProgressChanged;
                    ret = updater.Update(avneraHost);
                    updater.ProgressChanged -= Host_ProgressChanged;
                }
                else
                {
                    ret = 0;
                }
                updater = null;
                step++;

                if (ret != 0)
                {
                    throw new Exception();
                }

                updater = new AvneraUpdater(false, avneraClientPid, avneraClientHidPattern1, avneraClientHidPattern2);
                // The client is found by either client pattern. If none is present, the user is
                // asked to plug in the product and the search repeats every 500 ms until exactly
                // one device matches.
                devices = HidDevice.FindHidDevice(new string[] { "(" + avneraClientHidPattern1 + ")|(" +
                                                                 avneraClientHidPattern2 + ")" });
                if (devices.Count == 0)
                {
                    ShowConnectDeviceDialog(UpdateFirmwareState.PlugProduct, step);

                    while (devices.Count != 1)
                    {
                        Thread.Sleep(500);
                        devices = HidDevice.FindHidDevice(new string[] {
                            "(" + avneraClientHidPattern1 + ")|(" +
                            avneraClientHidPattern2 + ")" });
                    }
                }

                using (HidDevice device = new HidDevice(devices[0], 0xC0000000, 0x80000000))
                {
                    version = GetVersion(device.Version);
                    // Applies the same older-only rule as the CNXT stage, using the client target
                    // from the versions string.
                    avneraClientUpdateRequired = (version.CompareTo(avneraClientVersion) < 0);
                    Console.WriteLine(String.Format("Check headset version {0}  {1}", device.Version, avneraClientVersion));
                }
                Console.WriteLine("Updating Avnera Client: {0}", devices[0]);
                ShowConnectDeviceDialog(UpdateFirmwareState.UpdatingProduct, step);

                if (avneraClientUpdateRequired)
                {
                    updater.ProgressChanged += Client_ProgressChanged;
                    ret = updater.Update(avneraClient);
                    updater.ProgressChanged -= Client_ProgressChanged;
                }
                else
                {
                    ret = 0;
                }
                step++;
                if (ret != 0)
                {
                    throw new Exception();
                }

                // Runs only when the first device found was a host device, meaning the CNXT stage
                // has not run yet; here the CNXT image is flashed without any version check.
                if (!isCNXTUpdated)
                {
                    devices = HidDevice.FindHidDevice(new string[] { cnxtHidPattern });
                    if (devices.Count == 0)
                    {
                        ShowConnectDeviceDialog(UpdateFirmwareState.PlugAdapter, step);

                        while(devices.Count != 1)
                        {
                            Thread.Sleep(500);
                            devices = HidDevice.FindHidDevice(new string[] { cnxtHidPattern });
                        }
                    }

                    ShowConnectDeviceDialog(UpdateFirmwareState.UpdatingAdapter, step);
                    using (var synaCapeUpdater = new SynaCapeUpdater())
                    {
                        fileName = Path.Combine(fwPath, avneraFilename);
                        ret = synaCapeUpdater.Initialize(0x951, productId, fileName);
                        if (ret == 0)
                        {
                            synaCapeUpdater.SetCallbacks(this);
                        }
                        else
                        {
                            Console.WriteLine("Failed to initialize {0:X4}", productId);
                            ret = -1;
                            throw new Exception();
                        }
                        ret = synaCapeUpdater.ConnectDevice();
                        if (ret != 0)
                        {
                            Console.WriteLine("Failed to connect device");
                            ret = -1;
                            throw new Exception();
                        }

                        ret = synaCapeUpdater.Upgrade();
                        synaCapeUpdater.DisconnectDevice();
                        step++;
                        if (ret != 0)
                        {
                            throw new Exception();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure throws to here. ret keeps the code set before the throw: -1 for a
                // missing host image or an init or connect failure, -2 for a missing client image,
                // or an upgrade's own nonzero result. A throw that leaves ret at 0 counts as -1.
                Console.WriteLine(ex);
                if (ret == 0)
                {
                    ret = -1;
                }
            }

            // A ret of 0 reports SuccessAndReboot at 1000, and any other code reports Failure at
            // 0; the same ret is returned to the caller.
            UpdateFirmwareState state = UpdateFirmwareState.Normal;
            if (ret == 0)
            {
                state = UpdateFirmwareState.SuccessAndReboot;
                UpdateProgress(state, 1000);
            }
            else
            {
                
                UpdateProgress(UpdateFirmwareState.Failure, 0);
            }



            return ret;
        }

        /// <summary>
        /// Both the host and client handlers forward AvneraUpdater progress unchanged with state
        /// Normal.
        /// </summary>
        private void Host_ProgressChanged(object sender, int e)
        {
            ShowUpdateProgressAsync(e);
        }

        private void Client_ProgressChanged(object sender, int e)
        {
            ShowUpdateProgressAsync(e);
        }

        /// <summary>
        /// Called through ISynFwUpgradeCallbacks while SynaCapeUpdater.Upgrade runs. The value is
        /// multiplied by 10, so 50 is reported as 500 with state Normal.
        /// </summary>
        public void OnSynaProgress(short nProgress)
        {
            ShowUpdateProgressAsync(nProgress * 10);
        }
    }
}
