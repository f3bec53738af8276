/*
 * Represents a USB webcam as a device. The constructor takes vendor and product IDs from the
 * symbolic link, resolves a camera index, opens a Media Foundation source with its camera-control
 * and video-amp interfaces, and builds a WebcamConfig from the enumerated formats and subclass
 * settings. Get methods read values and ranges through those interfaces, while set methods write
 * to the device and mirror each value into WebcamConfig. Advanced options are recorded in
 * CaptureAdvancedConfig and forwarded through the WebcamHelper singleton, which also stops and
 * starts the preview. Dispose, which PreStop calls, releases the interfaces.
 */
using MediaFoundation;
using MediaFoundation.Misc;
using ValriRex.Common;
using ValriRex.Devices.UVC;
using static ValriRex.Devices.UVC.DirectShow.Win32API;
using static ValriRex.Devices.UVC.WebcamModel;
using ValriRex.Effects;
using static ValriRex.Model.CaptureAdvanceModel;
using ValriRex.Webcam;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Utils = ValriRex.Devices.UVC.Utils;

namespace ValriRex.Devices
{
    public abstract class UVCDeviceBase : SelviTecDevice
    {
        /// <summary>
        /// Camera index that WebcamHelper.GetCamIDDS finds for the symbolic link. The constructor
        /// throws when it is negative, so a built object holds zero or more, and SetResolution
        /// passes it when starting the preview.
        /// </summary>
        public int CamID { get; private set; }

        /// <summary>
        /// Media source opened for this device's VID/PID in the constructor; Dispose releases it
        /// and sets it to null.
        /// </summary>
        private IMFMediaSource _imfSource;
        /// <summary>
        /// Both interfaces come from _imfSource through an as cast, so either is null when the
        /// source does not expose it; Dispose also sets both to null.
        /// </summary>
        protected IAMVideoProcAmp _imv;
        protected IAMCameraControl _imc;

        /// <summary>
        /// Built at the end of the constructor; the set methods keep the Current and IsAuto values
        /// in its property lists in step with what they send.
        /// </summary>
        protected WebcamConfig WebcamConfig { get; private set; }
        /// <summary>
        /// Holds the advanced capture switches and values that the SetAdvance methods record before
        /// forwarding them.
        /// </summary>
        protected CaptureAdvancedConfig CaptureAdvancedConfig { get; private set; }

        /// <summary>
        /// The lighting and effect members of the base device have no webcam behavior here and
        /// throw NotImplementedException.
        /// </summary>
        public override EffectImplBase CreateEffect(EffectItemBase item)
        {
            throw new NotImplementedException();
        }

        public override void SetAllLEDOff()
        {
            throw new NotImplementedException();
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            throw new NotImplementedException();
        }

        protected override void InitDevice()
        {
            base.InitDevice();

        }

        public UVCDeviceBase(string symbolicLink)
        {
            // The identity fields are filled from the symbolic link before any lookup that can
            // throw; DeviceID keeps the full link.
            CanLink = false;

            ushort vid, pid;
            Common.Utils.ParseVIDPID(symbolicLink, out vid, out pid);

            VendorID = vid;
            ProductID = pid;
            DeviceID = symbolicLink;

            DeviceType = SelviTecDeviceType.Webcam;

            // A negative camera index aborts construction with an exception, so no object is built
            // for a link that WebcamHelper cannot resolve.
            CamID = WebcamHelper.GetCamIDDS(symbolicLink);
            if (CamID < 0)
            {
                var ex = new Exception("Cannot get cam ID.");
                throw ex;
            }

            // The x4 format gives four lowercase hex digits, e.g. vid 0x1234 and pid 0xAB give
            // "\\?\USB#VID_1234&PID_00ab", which is uppercased to "...PID_00AB" before the media
            // source lookup.
            string vidpidStr = $"\\\\?\\USB#VID_{vid:x4}&PID_{pid:x4}";
            Utils.GetDeviceMediaSource(vidpidStr.ToUpperInvariant(), out _imfSource);
            if (_imfSource == null)
            {
                throw new ArgumentException("_imfSource == null");
            }

            // The as casts yield null rather than throwing when the source lacks an interface.
            _imc = _imfSource as IAMCameraControl;
            _imv = _imfSource as IAMVideoProcAmp;

            List<VideoFormat> supportedFormats;
            // On failure the source is released and the constructor returns, which leaves
            // WebcamConfig and CaptureAdvancedConfig null while the IDs and CamID stay set.
            var hr = Utils.EnumerateCaptureFormats(_imfSource, out supportedFormats, true);
            if (!COMBase.Succeeded(hr))
            {
                COMBase.SafeRelease(_imfSource);
                Logger.WriteLine("MFCreateAttributes error");
                return;
            }

            // The abstract members are called from the base constructor, so subclass overrides run
            // before the subclass constructor body and must not rely on fields it sets.
            WebcamConfig = new WebcamConfig(DefaultVideoFormat, supportedFormats, CreateCameraSetting(), CreateVideoSetting());
            CaptureAdvancedConfig = new CaptureAdvancedConfig();
        }

        /// <summary>
        /// Subclasses supply the control property lists, the default video format, and the friendly
        /// name that SetResolution passes when starting the preview.
        /// </summary>
        protected abstract CameraControlConfig CreateCameraSetting();
        protected abstract VideoControlConfig CreateVideoSetting();

        public abstract VideoFormat DefaultVideoFormat { get; }
        protected abstract string GetFriendlyName();

        /// <summary>
        /// The outputs start at 0 and false, which is what a failed read leaves; isAuto is true
        /// only when the flags equal Auto exactly.
        /// </summary>
        protected bool GetCameraCurrenValue(CameraControlProperty property, out int value, out bool isAuto)
        {
            value = 0;
            isAuto = false;
            if (!Utils.CheckHResult(_imc.Get(property, out int current, out CameraControlFlags controlflags), "_imc.Get"))
            {
                return false;
            }
            value = current;
            isAuto = (controlflags == CameraControlFlags.Auto);
            return true;
        }

        /// <summary>
        /// Returns null when the range query fails. The auto value is true only when the flags
        /// equal Auto and Manual combined, so a range reporting Auto alone or Manual alone gives
        /// false.
        /// </summary>
        protected MetaData GetCameraMetaData(CameraControlProperty property)
        {
            int min = 0, max = 0, step = 0, default_ = 0;
            CameraControlFlags controlflags;
            if (!Utils.CheckHResult(_imc.GetRange(property, out min, out max, out step, out default_, out controlflags), "_imc.GetRange"))
            {
                return null;
            }
            bool auto = ((int)controlflags) == (Convert.ToInt32(CameraControlFlags.Auto) | Convert.ToInt32(CameraControlFlags.Manual));

            return new MetaData(min, max, step, default_, auto);
        }

        /// <summary>
        /// Video counterpart of GetCameraCurrenValue, with the same zeroed outputs on failure and
        /// the same exact match on Auto.
        /// </summary>
        protected bool GetVideoCurrenValue(VideoProcAmpProperty property, out int value, out bool isAuto)
        {
            value = 0;
            isAuto = false;
            if (!Utils.CheckHResult(_imv.Get(property, out int current, out VideoProcAmpFlags controlflags), "_imv.Get"))
            {
                return false;
            }
            value = current;
            isAuto = (controlflags == VideoProcAmpFlags.Auto);
            return true;
        }

        /// <summary>
        /// Video counterpart of GetCameraMetaData: it returns null on failure and reports auto only
        /// for the combined Auto and Manual flags.
        /// </summary>
        protected MetaData GetVideoMetaData(VideoProcAmpProperty property)
        {
            int min = 0, max = 0, step = 0, default_ = 0;
            VideoProcAmpFlags controlflags;
            if (!Utils.CheckHResult(_imv.GetRange(property, out min, out max, out step, out default_, out controlflags), "_imv.GetRange"))
            {
                return null;
            }
            bool auto = ((int)controlflags) == (Convert.ToInt32(VideoProcAmpFlags.Auto) | Convert.ToInt32(VideoProcAmpFlags.Manual));

            return new MetaData(min, max, step, default_, auto);
        }

        /// <summary>
        /// Sends the value with the Manual flag. The cached Current is written whatever the call
        /// returns, because the HRESULT is checked only at the end. The property must be in the
        /// config list, or FirstOrDefault yields null and the assignment throws.
        /// </summary>
        public bool SetValue(CameraControlProperty property, int value)
        {
            var hr = _imc.Set(property, value, CameraControlFlags.Manual);
            var prop = WebcamConfig.CameraControlConfig.Properties.FirstOrDefault(x => x.Type == property);
            prop.Current = value;
            return Utils.CheckHResult(hr, "SetValue CameraControlProperty");
        }

        /// <summary>
        /// Auto sends the value 1; manual sends the cached Current value.
        /// </summary>
        public bool SetFlagBoolean(CameraControlProperty property, bool auto)
        {
            // The cached entry is looked up first because manual mode resends its Current value;
            // IsAuto is recorded even when the device call fails.
            var prop = WebcamConfig.CameraControlConfig.Properties.FirstOrDefault(x => x.Type == property);
            HResult hr;
            if (auto)
            {
                hr = _imc.Set(property, 1, CameraControlFlags.Auto);
            }
            else
            {
                hr = _imc.Set(property, prop.Current, CameraControlFlags.Manual);
            }
            prop.IsAuto = auto;

            return Utils.CheckHResult(hr, "SetAuto CameraControlProperty");
        }

        /// <summary>
        /// Same as the camera overload: it sends the value with the Manual flag and caches Current
        /// regardless of the result.
        /// </summary>
        public bool SetValue(VideoProcAmpProperty property, int value)
        {
            var hr = _imv.Set(property, value, VideoProcAmpFlags.Manual);
            var prop = WebcamConfig.VideoControlConfig.Properties.FirstOrDefault(x => x.Type == property);
            prop.Current = value;
            return Utils.CheckHResult(hr, "SetValue VideoProcAmpProperty");
        }

        /// <summary>
        /// Same as the camera overload: auto sends 1, manual resends the cached Current, and IsAuto
        /// is recorded whatever the result.
        /// </summary>
        public bool SetFlagBoolean(VideoProcAmpProperty property, bool auto)
        {
            var prop = WebcamConfig.VideoControlConfig.Properties.FirstOrDefault(x => x.Type == property);
            HResult hr;
            if (auto)
            {
                hr = _imv.Set(property, 1, VideoProcAmpFlags.Auto);
            }
            else
            {
                hr = _imv.Set(property, prop.Current, VideoProcAmpFlags.Manual);
            }
            prop.IsAuto = auto;

            return Utils.CheckHResult(hr, "SetAuto VideoProcAmpProperty");
        }

        /// <summary>
        /// View is only recorded and never sent to the device. AutoFraming, the background switches
        /// and Flip are recorded and then forwarded. Any other command type throws.
        /// </summary>
        public virtual bool SetAdvanceBoolean(CommandType commandType, bool isOn)
        {
            switch (commandType)
            {
                case CommandType.AutoFraming:
                    CaptureAdvancedConfig.WELDEVIKConfig.AutoFrame = isOn;
                    break;
                // Blur and merge share one BackgroundRender switch, so turning either off clears
                // the recorded state for both.
                case CommandType.BackgroundBlur:
                case CommandType.BackgroundMerge:
                    CaptureAdvancedConfig.WELDEVIKConfig.BackgroundRender = isOn;
                    break;
                case CommandType.Flip:
                    CaptureAdvancedConfig.Flip = isOn;
                    break;
                case CommandType.View:
                    CaptureAdvancedConfig.View = isOn;
                    return true;
                default:
                    throw new NotImplementedException();
            }

            // The config already holds the new state, so it keeps that state even when the helper
            // returns false.
            return WebcamHelper.Instance.SetBoolean(commandType, isOn);
        }

        /// <summary>
        /// View records the zoom value (ZOOMNARROW, ZOOMMEDIUM or ZOOMWIDE), the background
        /// commands the transform type and Flip the flip axis; each is then forwarded. Any other
        /// command type throws.
        /// </summary>
        public bool SetAdvanceValue(CommandType commandType, int value)
        {
            switch (commandType)
            {
                case CommandType.View:
                    CaptureAdvancedConfig.ViewVal = value;
                    break;
                case CommandType.BackgroundBlur:
                case CommandType.BackgroundMerge:
                    // The int is cast to the enum without a range check, so any value is recorded
                    // and forwarded as given.
                    CaptureAdvancedConfig.WELDEVIKConfig.BackgroundType = (BACKGROUD_TRANSFORM_TYPE)value;
                    break;
                case CommandType.Flip:
                    CaptureAdvancedConfig.FlipType = (FLIP)value;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // As in SetAdvanceBoolean, the recorded value stays even when forwarding fails.
            return WebcamHelper.Instance.SetInt(commandType, value);
        }

        /// <summary>
        /// Records the body part that auto framing follows and forwards it. Only AutoFraming takes a
        /// body part; any other command type throws.
        /// </summary>
        public bool SetAdvanceValue(CommandType commandType, AUTOFRAMING_PART_BODY partBody)
        {
            if (commandType != CommandType.AutoFraming)
            {
                throw new NotImplementedException();
            }
            CaptureAdvancedConfig.WELDEVIKConfig.PartBody = partBody;

            // The body part goes to the helper as its int value, through the same SetInt path as
            // the other values.
            return WebcamHelper.Instance.SetInt(commandType, (int)partBody);
        }

        /// <summary>
        /// Records the format in the config and (re)starts the preview in it: a running capture is
        /// stopped first, and its loop gets a moment to end. False when the preview does not start.
        /// </summary>
        public bool SetResolution(VideoFormat videoFormat)
        {
            // The format is recorded before the restart, so it stays current even when the preview
            // fails to start.
            WebcamConfig.CurrentVideoFormat = videoFormat;
            if (WebcamHelper.Instance.StopWELDEVIK())
            {
                // The condition never turns true, so this always waits the full 200 ms timeout,
                // and it waits only when StopWELDEVIK reported a stop.
                SpinWait.SpinUntil(() => { return false; }, 200);
            }
            // The codec GUID is converted to a FourCC code for the helper; width, height and frame
            // rate come straight from the format.
            return WebcamHelper.Instance.StartWELDEVIK(CamID, GetFriendlyName(), DeviceID, videoFormat.Width, videoFormat.Height, videoFormat.FrameRate, Utils.GuidToFourcc(videoFormat.Codec));
        }

        /// <summary>
        /// Fields are nulled after release, so a second call skips them. StopWELDEVIK runs on every
        /// call.
        /// </summary>
        public void Dispose()
        {
            // The interfaces are released before the source they were cast from.
            if (_imv != null)
            {
                Marshal.ReleaseComObject(_imv);
                _imv = null;
            }
            if (_imc != null)
            {
                Marshal.ReleaseComObject(_imc);
                _imc = null;
            }
            if (_imfSource != null)
            {
                Marshal.ReleaseComObject(_imfSource);
                _imfSource = null;
            }
            WebcamHelper.Instance.StopWELDEVIK();
        }

        public override void PreStop()
        {
            // After PreStop the interface fields are null, so the get and set methods can no
            // longer reach the device.
            Dispose();
        }

        public override void ResetToDefault()
        {
            // Each property first gets its default, which SetValue also caches as Current, and
            // then automatable ones switch to auto. In that order, a later switch back to manual
            // resends the default.
            foreach (var item in WebcamConfig.CameraControlConfig.Properties)
            {
                SetValue(item.Type, item.Data.Default);
                if (item.Data.Automatable)
                {
                    //all of uvc device flag is auto
                    SetFlagBoolean(item.Type, true);
                }
            }

            foreach (var item in WebcamConfig.VideoControlConfig.Properties)
            {
                SetValue(item.Type, item.Data.Default);
                if (item.Data.Automatable)
                {
                    //all of uvc device flag is auto
                    SetFlagBoolean(item.Type, true);
                }
            }

            // The base reset runs after the webcam properties have been reset.
            base.ResetToDefault();
        }

        public override void Serialize(BinaryWriter bw)
        {
            // The order is base data, then WebcamConfig, then CaptureAdvancedConfig. Deserialize
            // reads in the same order, so the two methods must change together.
            base.Serialize(bw);

            WebcamConfig.Serialize(bw);
            CaptureAdvancedConfig.Serialize(bw);
        }

        public override void Deserialize(BinaryReader br, int version)
        {
            base.Deserialize(br, version);

            // The same version value is handed to both configs after the base data is read.
            WebcamConfig.Deserialize(br, version);
            CaptureAdvancedConfig.Deserialize(br, version);
        }

        /// <summary>
        /// Only AdjustmentCheck is handled; 1 means true and any other value false. Other types
        /// are ignored.
        /// </summary>
        public void SetWebcomfigVal(UVC.Common type, int val)
        {
            switch (type)
            {
                case UVC.Common.AdjustmentCheck:
                    WebcamConfig.IsAdjustmentCheck = (val == 1) ? true : false;
                    break;
            }
        }
    }
}
