/*
 * Tracks a wireless headset's link and battery from the input reports it sends. Each report stamps
 * previousTime. Reports with the 0x21,0xFF,0x05 prefix are also decoded into a charging state and
 * a battery percentage in 5% steps, after which CheckBatteryNotification runs. A one-second timer,
 * started in Start and disposed in Stop, sets Sleeping from the age of that timestamp and queues a
 * battery query on every tick. OpenDevice sets up notifications and the device only when it
 * opened, is not in upgrade mode and has no newer built-in firmware.
 */
using ValriRex.Devices.Headset.CloudFlightWireless;

namespace ValriRex.Devices.Headset
{
    public class HeadsetCloudFlightWireless : SelviTecHeadsetDevice<CMDHSCloudFlightWirelessBase, CMDHSCloudFlightWirelessShowLighting>
    {
        /// <summary>
        /// Created in Start, then disposed and set to null in Stop; null while the device is not
        /// started.
        /// </summary>
        private System.Threading.Timer _timer;

        /// <summary>
        /// Written by the input-report handler and read on the timer thread. Until the first report
        /// arrives it holds DateTime's default value, so the first tick always sets Sleeping to
        /// true.
        /// </summary>
        private System.DateTime previousTime;

        public HeadsetCloudFlightWireless()
        {
            this.Model = SelviTecDeviceModel.Headset_CloudFlightWireless;
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);

            if (this.IsOpened && !this.UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                // The notification tunnel is opened before SetupDevice.
                this.OpenNotificationTunnel();

                this.SetupDevice();
            }
        }

        protected override void InitDevice()
        {
            base.InitDevice();
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();
        }

        public override void ApplyPreset(Model.Preset preset)
        {
            base.ApplyPreset(preset);
        }

        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            previousTime = System.DateTime.Now;
            // Any report refreshes the timestamp above, but only this prefix carries battery
            // bytes, at positions 3 and 4.
            if (buffer[0] == 0x21 && buffer[1] == 0xFF && buffer[2] == 0x05)
            {
                UpdateBatteryInfo(buffer[3], buffer[4]);
            }
        }

        public override void Start()
        {
            base.Start();
            // A due time of zero makes the first tick run immediately; later ticks come every
            // second.
            _timer = new System.Threading.Timer(TimerTicked, null, System.TimeSpan.Zero, new System.TimeSpan(0, 0, 1));
        }

        public override void Stop(bool waitUntilStopped = true)
        {
            base.Stop(waitUntilStopped);
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void TimerTicked(object state)
        {
            // With one-second ticks, Sleeping becomes true once more than two seconds pass without
            // any input report. It goes back to false on the first tick after a report arrives.
            if ((System.DateTime.Now - previousTime).TotalSeconds > 2)
            {
                Common.Logger.WriteLine("Disconnected");
                Sleeping = true;
            }
            else
            {
                Common.Logger.WriteLine("Connected");
                Sleeping = false;
            }

            // A battery query is queued on every tick, whether or not the headset is marked
            // sleeping.
            var cmd = new CMDHSCloudFlightWirelessGetBatteryInfo();
            AddCommand(cmd);
        }

        private void UpdateBatteryInfo(byte highByte, byte lowByte)
        {
            // Charging means high byte 0x11, or high byte 0x10 with a low byte of at least 0x14.
            // For example, 0x10/0x13 gives NoCharging even though the percentage is 100.
            if ((highByte == 0x10 && lowByte >= 0x14) || highByte == 0x11)
            {
                ChargingStatus = ChargingStatus.WireCharging;
            }
            else
            {
                ChargingStatus = ChargingStatus.NoCharging;
            }

            Battery = BatteryPercentage(highByte, lowByte);

            Common.Logger.WriteLine($"HighByte: {highByte}, LowByte: {lowByte}, Battery: {Battery}");
            CheckBatteryNotification();
        }

        /// <summary>
        /// Maps high byte 0x0D to 5%, and 0x0E and 0x0F to bands of the low byte. For example,
        /// 0x0E/0xA5 gives 30 and 0x0F/0x50 gives 85. High bytes 0x10 and 0x11 give 100, and any
        /// other high byte gives 1.
        /// </summary>
        private short BatteryPercentage(byte highByte, byte lowByte)
        {
            // Range from 5 to 65 -- HighByte = 0x0D, 0x0E ; LowByte = 0x00 to 0xFF
            if (highByte == 0x0D)
            {
                return 5;
            }

            if (highByte == 0x0E)
            {
                if (lowByte >= 0x00 && lowByte <= 0x59)
                {
                    return 10;
                }

                if (lowByte >= 0x5A && lowByte <= 0x77)
                {
                    return 15;
                }

                if (lowByte >= 0x78 && lowByte <= 0x94)
                {
                    return 20;
                }

                if (lowByte >= 0x95 && lowByte <= 0x9F)
                {
                    return 25;
                }

                if (lowByte >= 0xA0 && lowByte <= 0xA9)
                {
                    return 30;
                }

                if (lowByte >= 0xAA && lowByte <= 0xB3)
                {
                    return 35;
                }

                if (lowByte >= 0xB4 && lowByte <= 0xBD)
                {
                    return 40;
                }

                if (lowByte >= 0xBE && lowByte <= 0xC7)
                {
                    return 45;
                }

                if (lowByte >= 0xC8 && lowByte <= 0xD1)
                {
                    return 50;
                }

                if (lowByte >= 0xD2 && lowByte <= 0xDB)
                {
                    return 55;
                }

                if (lowByte >= 0xDC && lowByte <= 0xEF)
                {
                    return 60;
                }

                if (lowByte >= 0xF0 && lowByte <= 0xFF)
                {
                    return 65;
                }

                return -1;
            }

            // Range from 70 to 100 -- HighByte = 0x0F ; LowByte = 0x00 to 0xFF
            if (highByte == 0x0F)
            {
                if (lowByte >= 0x00 && lowByte <= 0x13)
                {
                    return 70;
                }

                if (lowByte >= 0x14 && lowByte <= 0x31)
                {
                    return 75;
                }

                if (lowByte >= 0x32 && lowByte <= 0x45)
                {
                    return 80;
                }

                if (lowByte >= 0x46 && lowByte <= 0x63)
                {
                    return 85;
                }

                if (lowByte >= 0x64 && lowByte <= 0x77)
                {
                    return 90;
                }

                if (lowByte >= 0x78 && lowByte <= 0x81)
                {
                    return 95;
                }

                if (lowByte >= 0x82 && lowByte <= 0xFF)
                {
                    return 100;
                }

                return -1;
            }

            // HighByte = 0x10, 0x11 --> 100 %
            if (highByte == 0x10 || highByte == 0x11)
            {
                return 100;
            }

            return 1;
        }

        public override byte[] CreateBuffer()
        {
            // Sized to the output report length and left all zero; the commands fill in every
            // header byte themselves.
            return new byte[Device.OutputReportByteLength];
        }

        public override void AddCommand(CMDHSCloudFlightWirelessBase cmd)
        {
            base.AddCommand(cmd);
        }
    }
}
