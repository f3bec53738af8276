/*
 * Starts the app only when a supported headset is attached: it checks the HID devices once a
 * second, up to 30 times, and exits without showing a window if no path matches either Ralphie
 * constant.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using ValriRexGeneralHelper.Common;
using ValriRexGeneralHelper.Models;
using ValriRexGeneralHelper.Models.HID;

namespace ValriRexGeneralHelper
{
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var isDetected = false;
            // Up to 30 attempts 1 s apart, about 30 seconds in all, so a headset plugged in
            // shortly after launch is still found.
            for (var i = 0; i < 30; i++) 
            {
                var devices = Common.DeviceDetection.DetectAllDevices();
                foreach (var device in devices)
                {
                    if (Utils.IsCultureInvariantMatch(
                            device.DevicePath.ToLowerInvariant(), GlobalValues.RalphieDevicePath)
                            || Utils.IsCultureInvariantMatch(
                            device.DevicePath.ToLowerInvariant(), GlobalValues.RalphieTreadDevicePath))
                    {
                        isDetected = true;
                        break;
                    }
                }

                if (isDetected)
                {
                    break;
                }

                Thread.Sleep(1000);
            }

            // No matching device: Main returns and the process ends.
            if (!isDetected)
            {
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new MainForm());
        }
    }
}
