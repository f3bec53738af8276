using ValriRex.Common;
using ValriRex.Devices.Microphone.SoloCast;

namespace ValriRex.Devices.Microphone
{
    /// <summary>
    /// USB microphone with one HID interface: its mute follows the program (MuteDeviceCommand) and
    /// the mute button, which the device reports as it is pressed.
    /// </summary>
    public class MicrophoneSoloCast : SelviTecMicrophoneDevice<CMDMICSoloCastBase, CMDMICSoloCastShowLighting>
    {
        public MicrophoneSoloCast()
        {
            Model = SelviTecDeviceModel.Mircophone_Solocast;
            Engine.DeviceModel = Model;
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            Logger.WriteLine($"Solocast: open {deviceId} {IsOpened}");
            if (IsOpened)
            {
                // The notification tunnel is opened before SetupDevice, so it is open when
                // InitDevice queues the mute query.
                OpenNotificationTunnel();
                Connected = true;
                UpdateID();
                SetupDevice();
            }
        }

        protected override void InitDevice()
        {
            base.InitDevice();
            AddCommand(new CMDMICSoloCastGetMuteStatus());
        }

        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            // The length check guards buffer[2]. Replies to both the set and the get command carry
            // the state in byte 2.
            if (buffer.Length > 2 && buffer[0] == CMDMICSoloCastBase.ReportId && (buffer[1] == CMDMICSoloCastBase.SetMuteCode || buffer[1] == CMDMICSoloCastBase.GetMuteCode))
            {
                // Any value other than 0x01 counts as unmuted, and the event is raised only on a
                // change.
                bool muted = buffer[2] == 0x01;
                if (muted != MicrophoneMuted)
                {
                    MicrophoneMuted = muted;
                    OnAudioDeviceMuted(AudioDeviceType.Microphone, muted, true);
                }
            }
        }

        public override void ChangeMicrophoneMuteStatus(bool muted)
        {
            base.ChangeMicrophoneMuteStatus(muted);
            AddCommand(new CMDMICSoloCastSetMuteStatus { Muted = muted });
        }
    }
}
