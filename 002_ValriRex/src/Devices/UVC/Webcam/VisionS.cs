/*
 * Webcam device class for the Vision S. It reports 1920x1080 at 60 fps MJPEG as the default format
 * and builds camera and video property sets from values read through the base class, with fixed
 * fallbacks. HDR is switched through three functions of a native extension library. HDR is forced
 * off at construction, and later changes go through SetAdvanceBoolean, which also calls
 * StopWELDEVIK on the shared WebcamHelper, waits, and records the new state. Each SetHDR call
 * opens the device, sends one 8-byte command and closes it again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.AccessControl;
using MediaFoundation;
using ValriRex.Common;
using static ValriRex.Devices.UVC.DirectShow.Win32API;
using ValriRex.Model;
using ValriRex.Webcam;

namespace ValriRex.Devices.UVC.Webcam
{
    class VisionS : UVCDeviceBase
    {
        /// <summary>
        /// Native entry points used by SetHDR. For OpenDeviceByPath and IspCommand, the code below
        /// treats a nonzero return as failure.
        /// </summary>
        [DllImport("AitUVCExtApiWrapper.dll", CharSet = CharSet.Unicode)]
        public static extern int OpenDeviceByPath(string devPath, out IntPtr pDevHandle);

        [DllImport("AitUVCExtApiWrapper.dll")]
        public static extern int IspCommand(IntPtr DevHandle, byte[] cmdIn, byte[] cmdOut);
        
        [DllImport("AitUVCExtApiWrapper.dll")]
        public static extern void CloseDevice(IntPtr pDevHandle);

        public override WebcamModel.VideoFormat DefaultVideoFormat
        {
            get
            {
                // A new instance is built on every read, so changing one returned object never
                // affects a later read.
                return new WebcamModel.VideoFormat(1920, 1080, 60, MFMediaType.MJPG);
            }
        }

        public VisionS(string symbolicLink) : base(symbolicLink)
        {
            Name = "Vision S";
            Model = SelviTecDeviceModel.Webcam_VisionS;

            // This runs inside the constructor, so a device that cannot be opened or rejects the
            // command makes construction throw.
            SetHDR(false);
        }

        protected override void InitDevice()
        {
            // Adds no device-specific steps, so everything comes from the base class.
            base.InitDevice();
        }

        protected override WebcamModel.CameraControlConfig CreateCameraSetting()
        {
            // value and isAuto are shared by every entry below. Within each initializer, Current
            // is assigned before IsAuto, so IsAuto reads the isAuto from that same entry's
            // GetCameraCurrenValue call. When the read returns false, Current falls back to the
            // literal after the colon (for example 100 for Zoom), while IsAuto still takes
            // whatever the failed call left in isAuto.
            int value; bool isAuto;
            var properties = new List<WebcamModel.CameraProperty>
            {
                new WebcamModel.CameraProperty()
                {
                    Type = CameraControlProperty.Zoom,
                    Current = GetCameraCurrenValue(CameraControlProperty.Zoom, out value, out isAuto)?value:100,
                    IsAuto = isAuto,
                    Data = GetCameraMetaData(CameraControlProperty.Zoom)
                },
                new WebcamModel.CameraProperty()
                {
                    Type = CameraControlProperty.Focus,
                    Current = GetCameraCurrenValue(CameraControlProperty.Focus, out value, out isAuto)?value:1,
                    IsAuto = isAuto,
                    Data = GetCameraMetaData(CameraControlProperty.Focus)
                },
                new WebcamModel.CameraProperty()
                {
                    Type = CameraControlProperty.Exposure,
                    Current = GetCameraCurrenValue(CameraControlProperty.Exposure, out value, out isAuto)?value:-6,
                    IsAuto = isAuto,
                    Data = GetCameraMetaData(CameraControlProperty.Exposure)
                },
                new WebcamModel.CameraProperty()
                {
                    Type = CameraControlProperty.Pan,
                    Current = GetCameraCurrenValue(CameraControlProperty.Pan, out value, out isAuto)?value:0,
                    IsAuto = isAuto,
                    Data = GetCameraMetaData(CameraControlProperty.Pan)
                },
                new WebcamModel.CameraProperty()
                {
                    Type = CameraControlProperty.Tilt,
                    Current = GetCameraCurrenValue(CameraControlProperty.Tilt, out value, out isAuto)?value:0,
                    IsAuto = isAuto,
                    Data = GetCameraMetaData(CameraControlProperty.Tilt)
                },
                new WebcamModel.CameraProperty()
                {
                    Type = CameraControlProperty.AutoExposurePriority,
                    Current = GetCameraCurrenValue(CameraControlProperty.AutoExposurePriority, out value, out isAuto)?value:0,
                    IsAuto = isAuto,
                    Data = GetCameraMetaData(CameraControlProperty.AutoExposurePriority)
                }
            };

            return new WebcamModel.CameraControlConfig(properties);
        }

        protected override WebcamModel.VideoControlConfig CreateVideoSetting()
        {
            // Same pattern as the camera set: a failed read gives the listed fallback, such as 128
            // for brightness, contrast and saturation, or 5000 for white balance.
            int value; bool isAuto;
            var properties = new List<WebcamModel.VideoProperty>
            {
                new WebcamModel.VideoProperty()
                {
                    Type = VideoProcAmpProperty.Brightness,
                    Current = GetVideoCurrenValue(VideoProcAmpProperty.Brightness, out value, out isAuto)?value:128,
                    IsAuto = isAuto,
                    Data = GetVideoMetaData(VideoProcAmpProperty.Brightness)
                },
                new WebcamModel.VideoProperty()
                {
                    Type = VideoProcAmpProperty.Contrast,
                    Current = GetVideoCurrenValue(VideoProcAmpProperty.Contrast, out value, out isAuto)?value:128,
                    IsAuto = isAuto,
                    Data = GetVideoMetaData(VideoProcAmpProperty.Contrast)
                },
                new WebcamModel.VideoProperty()
                {
                    Type = VideoProcAmpProperty.Saturation,
                    Current = GetVideoCurrenValue(VideoProcAmpProperty.Saturation, out value, out isAuto)?value:128,
                    IsAuto = isAuto,
                    Data = GetVideoMetaData(VideoProcAmpProperty.Saturation)
                },
                new WebcamModel.VideoProperty()
                {
                    Type = VideoProcAmpProperty.Sharpness,
                    Current = GetVideoCurrenValue(VideoProcAmpProperty.Sharpness, out value, out isAuto)?value:0,
                    IsAuto = isAuto,
                    Data = GetVideoMetaData(VideoProcAmpProperty.Sharpness)
                },
                new WebcamModel.VideoProperty()
                {
                    Type = VideoProcAmpProperty.WhiteBalance,
                    Current = GetVideoCurrenValue(VideoProcAmpProperty.WhiteBalance, out value, out isAuto)?value:5000,
                    IsAuto = isAuto,
                    Data = GetVideoMetaData(VideoProcAmpProperty.WhiteBalance)
                },
                new WebcamModel.VideoProperty()
                {
                    Type = VideoProcAmpProperty.BacklightCompensation,
                    Current = GetVideoCurrenValue(VideoProcAmpProperty.BacklightCompensation, out value, out isAuto)?value:0,
                    IsAuto = isAuto,
                    Data = GetVideoMetaData(VideoProcAmpProperty.BacklightCompensation)
                },
                new WebcamModel.VideoProperty()
                {
                    Type = VideoProcAmpProperty.Gain,
                    Current = GetVideoCurrenValue(VideoProcAmpProperty.Gain, out value, out isAuto)?value:0,
                    IsAuto = isAuto,
                    Data = GetVideoMetaData(VideoProcAmpProperty.Gain)
                },
                new WebcamModel.VideoProperty()
                {
                    Type = VideoProcAmpProperty.PowerLineFrequency,
                    Current = GetVideoCurrenValue(VideoProcAmpProperty.PowerLineFrequency, out value, out isAuto)?value:0,
                    IsAuto = isAuto,
                    Data = GetVideoMetaData(VideoProcAmpProperty.PowerLineFrequency)
                }
            };

            return new WebcamModel.VideoControlConfig(properties);
        }

        /// <summary>
        /// Returned as a constant rather than read from the device.
        /// </summary>
        protected override string GetFriendlyName()
        {
            return "Vision S";
        }

        /// <summary>
        /// Opens the device by the path WebcamHelper.GetDevicePathDS returns for DeviceID, sends an
        /// 8-byte ISP command whose byte 2 is 1 for on and 0 for off, then closes the handle. A
        /// nonzero return from either native call throws; otherwise the result is always true.
        /// </summary>
        public bool SetHDR(bool isOn)
        {
            if (OpenDeviceByPath(WebcamHelper.GetDevicePathDS(DeviceID), out IntPtr devHandle) != 0)
            {
                throw new Exception("SetHDR, OpenDeviceByPath fail!");
            }

            var cmdInHdrEnableConfirm = new byte[] { 0xFF, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            cmdInHdrEnableConfirm[2] = (isOn ? (byte)0x01 : (byte)0x00);
            var cmdOutHdrBuf = new byte[8];

            if (IspCommand(devHandle, cmdInHdrEnableConfirm, cmdOutHdrBuf) != 0)
            {
                throw new Exception("SetHDR, IspCommand fail!");
            }

            CloseDevice(devHandle);

            return true;
        }

        /// <summary>
        /// Only HDR requests are handled here, and every other command type falls through to the
        /// base class. After switching HDR, StopWELDEVIK runs, then a 200 ms pause, and only then
        /// is CaptureAdvancedConfig.HDR updated, so the stored flag changes only if SetHDR did not
        /// throw.
        /// </summary>
        public override bool SetAdvanceBoolean(CaptureAdvanceModel.CommandType commandType, bool isOn)
        {
            if (commandType == CaptureAdvanceModel.CommandType.HDR)
            {
                SetHDR(isOn);
                WebcamHelper.Instance.StopWELDEVIK();
                // The predicate never becomes true, so SpinUntil always runs to its 200 ms timeout
                // and acts as a fixed delay.
                SpinWait.SpinUntil(() => { return false; }, 200);
                CaptureAdvancedConfig.HDR = isOn;
                return true;
            }

            return base.SetAdvanceBoolean(commandType, isOn);
        }
    }
}
