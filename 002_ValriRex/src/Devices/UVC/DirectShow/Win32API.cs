/*
 * Declares managed COM bindings for the DirectShow video processing amplifier and camera control
 * interfaces, plus the property, flag and frequency enums they use. The two interfaces share one
 * calling pattern: GetRange reports the minimum, maximum, step, default and supported Auto/Manual
 * flags for a property, Get reads the current value and mode, and Set writes a value with a mode.
 * Each method is marked PreserveSig, so a failing native call comes back as an HResult the caller
 * must check rather than as an exception. The enum numbers are handed to the native methods
 * unchanged, so every member value must match the native definition.
 */
using MediaFoundation;
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ValriRex.Devices.UVC.DirectShow
{

    public class Win32API
    {

        /// <summary>
        /// Video Processing Amplifier
        /// </summary>
        public enum VideoProcAmpProperty
        {
            Brightness = 0,
            Contrast = 1,
            Hue = 2,
            Saturation = 3,
            Sharpness = 4,
            Gamma = 5,
            ColorEnable = 6,
            WhiteBalance = 7,
            BacklightCompensation = 8,
            Gain = 9,
            /// <summary>
            /// The numbering jumps from 9 to 13, so this value is set explicitly; changing it would
            /// ask the device for a different property.
            /// </summary>
            PowerLineFrequency = 13,
        }

        /// <summary>
        /// None is -1, outside the 0 to 3 range used by the other members.
        /// </summary>
        public enum Frequency
        {
            None = -1,
            Diable = 0,
            //欧洲
            Hz50 = 1,
            //北美
            Hz60 = 2,
            //自动
            Auto = 3,
        }

        /// <summary>
        /// The Flags attribute lets Auto and Manual combine, as GetRange can report both as
        /// supported, while Get reports the current mode and Set takes the mode to apply.
        /// </summary>
        [FlagsAttribute]
        public enum VideoProcAmpFlags
        {
            None = 0x00000000,
            Auto = 0x0000001,
            Manual = 0x0000002
        }


        /// <summary>
        /// DirectShow Video Processing Amplifier
        /// </summary>
        /// <see cref="https://docs.microsoft.com/en-us/windows/win32/api/strmif/nn-strmif-iamvideoprocamp"/>
        [
        ComImport,
        SuppressUnmanagedCodeSecurity,
        Guid( "C6E13360-30AC-11D0-A18C-00A0C9118956" ),
        InterfaceType( ComInterfaceType.InterfaceIsIUnknown )
        ]
        public interface IAMVideoProcAmp
        {
            /// <summary>
            /// Out values are meaningful only when the returned HResult signals success.
            /// </summary>
            [PreserveSig]
            MediaFoundation.HResult GetRange(
                [In] VideoProcAmpProperty Property,
                out int pMin,
                out int pMax,
                out int pSteppingDelta,
                out int pDefault,
                out VideoProcAmpFlags pCapsFlags
                );

            /// <summary>
            /// The value passed should lie between the GetRange minimum and maximum, on multiples
            /// of its stepping delta.
            /// </summary>
            [PreserveSig]
            MediaFoundation.HResult Set(
                [In] VideoProcAmpProperty Property,
                [In] int lValue,
                [In] VideoProcAmpFlags Flags
                );

            [PreserveSig]
            MediaFoundation.HResult Get(
                [In] VideoProcAmpProperty Property,
                out int lValue,
                out VideoProcAmpFlags Flags
                );
        }
        /// <summary>
        /// Camera Control (Movement)
        /// </summary>
        public enum CameraControlProperty
        {
            Pan = 0,
            Tilt = 1,
            Roll = 2,
            Zoom = 3,
            Exposure = 4,
            Iris = 5,
            Focus = 6,
            /// <summary>
            /// The numbering jumps from 6 to 19; the explicit number is what reaches the native
            /// call.
            /// </summary>
            AutoExposurePriority = 19,
        }

        /// <summary>
        /// Values when It's being used
        /// </summary>        
        [FlagsAttribute]
        public enum CameraControlFlags
        {
            None = 0x00000000,
            Auto = 0x0000001,
            Manual = 0x0000002,
        }

        /// <summary>
        /// DirectShow CameraControl
        /// </summary>
        /// <see cref="https://docs.microsoft.com/en-us/windows/win32/api/strmif/nn-strmif-iamcameracontrol"/>
        [
        ComImport,
        SuppressUnmanagedCodeSecurity,
        Guid("C6E13370-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
        ]
        public interface IAMCameraControl
        {
            /// <summary>
            /// Same contract as IAMVideoProcAmp.GetRange, keyed by CameraControlProperty instead.
            /// </summary>
            [PreserveSig]
            MediaFoundation.HResult GetRange(
                [In] CameraControlProperty Property,
                out int pMin,
                out int pMax,
                out int pSteppingDelta,
                out int pDefault,
                out CameraControlFlags pCapsFlags
                );

            /// <summary>
            /// Takes a value within the GetRange limits together with the Auto or Manual mode to
            /// apply.
            /// </summary>
            [PreserveSig]
            MediaFoundation.HResult Set(
                [In] CameraControlProperty Property,
                [In] int lValue,
                [In] CameraControlFlags Flags
                );

            [PreserveSig]
            MediaFoundation.HResult Get(
                [In] CameraControlProperty Property,
                out int lValue,
                out CameraControlFlags Flags
                );
        }
    }
}
