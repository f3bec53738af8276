/*
 * Thin wrappers that turn audio requests into HXAudio.Instance.APOSetCommand calls, plus helpers
 * for Discord detection, the Windows sound panel and game-based EQ. Every APO wrapper passes a
 * command type, an optional device id that defaults to null, a mode cast to DSP_MODE that defaults
 * to 1, and one payload value or array. Headset game monitoring is handed to the main form when
 * one exists.
 */
using ValriRex.Audio;
using Libs.NGeniousAudio.Toolbox;
using ValriRex.Common.Commands;
using ValriRex.Common.Telemetry;
using ValriRex.Devices;
using ValriRex.Model.Headset;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ValriRex.Analytics;

namespace ValriRex.Common.RPCFunctions
{
    public static class AudioFunctions
    {
        public static void APOSetEQBand(List<EQSetting> settings,string deviceId=null, int mode = 1)
        {
            // Because settings is a List, this call is List<T>.ForEach: C# prefers the instance
            // method over the ForEach extension in LingExtension, so the list is enumerated with
            // no snapshot and no lock.
            settings.ForEach(o =>
             {
                 // Each EQSetting becomes its own SetEQBand command addressed by its BandID, so n
                 // settings produce n APO calls in list order.
                 var paras = new EQ_BAND_SETTING
                 {
                     eFilterType = (EQ_FILTER)o.FilterType,
                     fGain = o.Gain,
                     fQ = (float)o.QFactor,
                     uCentFreq = (uint)o.Frequency
                 };
                 HXAudio.Instance.APOSetCommand(APOCommandType.SetEQBand, deviceId, (DSP_MODE)mode, (uint)o.BandID, paras);

             });
        }



        internal static void APOSetDSP(bool enabled, string deviceId=null, int mode = 1)
        {
                HXAudio.Instance.APOSetCommand(APOCommandType.EnableDSP, deviceId, (DSP_MODE)mode, enabled);
        }

        internal static void APOEnableVirtualSurround(bool enabled, string deviceId=null, int mode = 1)
        {
            HXAudio.Instance.APOSetCommand(APOCommandType.EnableVirtualSurround, deviceId, (DSP_MODE)mode, enabled);
    
        }

        internal static void APOEnableEnvReverb(bool enabled, string deviceId=null, int mode = 1)
        {
            HXAudio.Instance.APOSetCommand(APOCommandType.EnableEnvReverb, deviceId, (DSP_MODE)mode, enabled);
        }

        internal static void APOEnableEQ(bool enabled, string deviceId=null, int mode = 1)
        {
            HXAudio.Instance.APOSetCommand(APOCommandType.EnableEQ, deviceId, (DSP_MODE)mode, enabled);
        }

        internal static void APOSetProcessingMode(int dSP_MODE_GAME, string deviceId=null, int mode = 1)
        {
            // The first argument is the processing-mode payload, while mode still selects the
            // DSP_MODE that the command targets.
            HXAudio.Instance.APOSetCommand(APOCommandType.SetProcessingMode, deviceId, (DSP_MODE)mode, (int)dSP_MODE_GAME);
        }

        internal static void APOSetEnvReverbVolume(float volume, string deviceId=null,int mode = 1)
        {
            HXAudio.Instance.APOSetCommand(APOCommandType.SetEnvReverbVolume, deviceId, (DSP_MODE)mode, volume);
        }
        internal static void APOSetEnvReverbSize(float size, string deviceId=null, int mode = 1)
        {
            HXAudio.Instance.APOSetCommand(APOCommandType.SetEnvReverbSize, deviceId, (DSP_MODE)mode, size);
        }

        internal static void APOSetSpeakerAngle(int[] angles, string deviceId=null, int mode = 1)
        {
            HXAudio.Instance.APOSetCommand(APOCommandType.SetSpeakerAngle, deviceId, (DSP_MODE)mode, angles);
        }

        internal static void APOSetSpeakerGain(float[] gains, string deviceId=null, int mode = 1)
        {
            HXAudio.Instance.APOSetCommand(APOCommandType.SetSpeakerGain, deviceId, (DSP_MODE)mode, gains);
        }


        //Load raw Config file
        public static void APOLoadPropFile(string path, string deviceId=null, int mode = 1)
        {
            HXAudio.Instance.APOSetCommand(APOCommandType.LoadPropFile,deviceId, (DSP_MODE)mode, path);

        }

        //Set PLKHeadSetInputGain
        public static void APOSetPlkInputGain(float[] gain, string deviceId=null, int mode = 1)
        {
            HXAudio.Instance.APOSetCommand(Common.Commands.APOCommandType.SetPlkInputGain, deviceId, (DSP_MODE)mode, gain);
        }


        internal static void StartHeadsetGameMonitoring()
        {
            // The null-conditional call makes this a no-op when no main form exists yet.
            var form = MainForm.CurrentForm;
            form?.StartHeadsetGameMonitoring();
        }

        internal static void StopHeadsetGameMonitoring()
        {
            var form = MainForm.CurrentForm;
            form?.StopHeadsetGameMonitoring();
        }

        internal static async Task<bool> CheckDiscordAsync()
        {
            bool found = false;
            try
            {
                // Compares exact file names, ignoring case, and stops at the first Discord.exe;
                // the whole loop shares one try, so any failure is reported and the method returns
                // false.
                foreach (Process process in Process.GetProcesses())
                {
                    var name = Utils.GetProcessName(process.Id);
                    if (string.IsNullOrEmpty(name)) continue;
                    name = Path.GetFileName(name);
                    if (string.Equals(name, "Discord.exe", StringComparison.CurrentCultureIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AnalyticsCenter.ReportException("AudioFunctions.CheckDiscordAsync", ex);
            }
            return found;
        }

        internal static void ChangeDevice(string deviceID)
        {
            try
            {
                // Launches rundll32 to open the Windows Sound control panel at tab index 0, where
                // the device is changed by the user.
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "rundll32.exe";
                startInfo.Arguments = "shell32.dll,Control_RunDLL mmsys.cpl,,0";
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                AnalyticsCenter.ReportException("AudioFunctions.ChangeDevice", ex);
            }
        }

        internal static void NotifyKnownGameChanged(KnownGames game)
        {
            // The game is stored globally before the loop, so each headset's ApplyGameEQ call
            // receives the same value from KnownGameUtil.Game.
            KnownGameUtil.Game = game;
            foreach (var item in SelviTecCenter.Center.Devices)
            {
                // Only headset devices are cast and updated; each one reports an EQ Optimized
                // event with its short model title and the game before its EQ is applied.
                if (item.DeviceType == SelviTecDeviceType.Headset)
                {
                    var hs = (SelviTecHeadsetDevice)item;
                    var modelName = SelviTecDeviceUtils.GetShortDeviceTitle(item.Model);
                    AnalyticsCenter.ReportInfo("EQ Optimized", new Dictionary<string, object>
                    {
                        ["device"] = modelName,
                        ["game"] =game
                    });

                    hs.ApplyGameEQ(KnownGameUtil.Game);
                }
            }
        }
    }
}
