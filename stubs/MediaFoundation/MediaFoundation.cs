// Stand-in for the Media Foundation .NET wrapper (namespace MediaFoundation): the HRESULT enum, the
// attribute and media type GUIDs, the capture-device interfaces and MFExtern, over the native
// stand-in libmfplat.so (stubs/native/mfplat.c). The interfaces hold only the methods the webcam
// code calls, in the order the native objects lay out their vtables; an interface that derives
// from IMFAttributes repeats the attribute methods first, as COM interop needs.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace MediaFoundation
{
    public enum HResult
    {
        /// <summary>
        /// Only S_OK and S_FALSE are named here. The MediaFoundation.NET HResult also names the
        /// error codes, so here a failure shows as a bare number.
        /// </summary>
        S_OK = 0,
        S_FALSE = 1,
    }

    public static class MFAttributesClsid
    {
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE = new Guid("c60ac5fe-252a-478f-a0ef-bc8fa5f7cad3");
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK = new Guid("58f0aad8-22bf-4f8a-bb3d-d2c4978c6e2f");
        public static readonly Guid MF_MT_FRAME_SIZE = new Guid("1652c33d-d6b2-4012-b834-72030849a37d");
        public static readonly Guid MF_MT_SUBTYPE = new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        public static readonly Guid MF_MT_FRAME_RATE = new Guid("c459a2e8-3d2c-4e44-b132-fee5156c7bb0");
    }

    public static class CLSID
    {
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_GUID = new Guid("8ac3587a-4ae7-42d8-99e0-0a6013eef90f");
    }

    /// <summary>
    /// Video subtypes: the FOURCC in the first field of the base media GUID.
    /// </summary>
    public static class MFMediaType
    {
        public static readonly Guid MJPG = new Guid("47504A4D-0000-0010-8000-00AA00389B71");
        public static readonly Guid NV12 = new Guid("3231564E-0000-0010-8000-00AA00389B71");
        public static readonly Guid YUY2 = new Guid("32595559-0000-0010-8000-00AA00389B71");
    }

    [ComImport, SuppressUnmanagedCodeSecurity, Guid("2cd2d921-c447-44a7-a13c-4adabfc247e3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFAttributes
    {
        [PreserveSig]
        HResult GetGUID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, out Guid pguidValue);

        [PreserveSig]
        HResult GetUINT64([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, out long punValue);

        [PreserveSig]
        HResult SetGUID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [In, MarshalAs(UnmanagedType.LPStruct)] Guid guidValue);

        [PreserveSig]
        HResult GetAllocatedString([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [MarshalAs(UnmanagedType.LPWStr)] out string ppwszValue, out int pcchLength);
    }

    [ComImport, SuppressUnmanagedCodeSecurity, Guid("7FEE9E9A-4A89-47a6-899C-B6A53A70FB67"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFActivate : IMFAttributes
    {
        [PreserveSig]
        new HResult GetGUID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, out Guid pguidValue);

        [PreserveSig]
        new HResult GetUINT64([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, out long punValue);

        [PreserveSig]
        new HResult SetGUID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [In, MarshalAs(UnmanagedType.LPStruct)] Guid guidValue);

        [PreserveSig]
        new HResult GetAllocatedString([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [MarshalAs(UnmanagedType.LPWStr)] out string ppwszValue, out int pcchLength);

        [PreserveSig]
        HResult ActivateObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
    }

    [ComImport, SuppressUnmanagedCodeSecurity, Guid("44ae0fa8-ea31-4109-8d2e-4cae4997c555"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFMediaType : IMFAttributes
    {
        [PreserveSig]
        new HResult GetGUID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, out Guid pguidValue);

        [PreserveSig]
        new HResult GetUINT64([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, out long punValue);

        [PreserveSig]
        new HResult SetGUID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [In, MarshalAs(UnmanagedType.LPStruct)] Guid guidValue);

        [PreserveSig]
        new HResult GetAllocatedString([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [MarshalAs(UnmanagedType.LPWStr)] out string ppwszValue, out int pcchLength);
    }

    [ComImport, SuppressUnmanagedCodeSecurity, Guid("279a808d-aec7-40c8-9c6b-a6b492c78a66"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFMediaSource
    {
        [PreserveSig]
        HResult CreatePresentationDescriptor(out IMFPresentationDescriptor ppPresentationDescriptor);
    }

    [ComImport, SuppressUnmanagedCodeSecurity, Guid("03cb2711-24d7-4db6-a17f-f3a7a479a536"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFPresentationDescriptor
    {
        [PreserveSig]
        HResult GetStreamDescriptorByIndex(int dwIndex, [MarshalAs(UnmanagedType.Bool)] out bool pfSelected, out IMFStreamDescriptor ppDescriptor);
    }

    [ComImport, SuppressUnmanagedCodeSecurity, Guid("56c03d9c-9dbb-45f5-ab4b-d80f47c05938"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFStreamDescriptor
    {
        [PreserveSig]
        HResult GetMediaTypeHandler(out IMFMediaTypeHandler ppMediaTypeHandler);
    }

    [ComImport, SuppressUnmanagedCodeSecurity, Guid("e93dcf6c-4b07-4e1e-8123-aa16ed6eadf5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFMediaTypeHandler
    {
        [PreserveSig]
        HResult GetMediaTypeCount(out int pdwTypeCount);

        [PreserveSig]
        HResult GetMediaTypeByIndex(int dwIndex, out IMFMediaType ppType);
    }

    public static class MFExtern
    {
        [DllImport("mfplat.dll", EntryPoint = "MFCreateAttributes")]
        private static extern HResult CreateAttributes(out IntPtr ppMFAttributes, int cInitialSize);

        [DllImport("mfplat.dll", EntryPoint = "MFEnumDeviceSources")]
        private static extern HResult EnumDeviceSources(IMFAttributes pAttributes, out IntPtr pppSourceActivate, out int pcSourceActivate);

        public static HResult MFCreateAttributes(out IMFAttributes ppMFAttributes, int cInitialSize)
        {
            ppMFAttributes = null;
            var hr = CreateAttributes(out IntPtr p, cInitialSize);
            if (hr == HResult.S_OK)
            {
                ppMFAttributes = (IMFAttributes)TakeObject(p);
            }
            return hr;
        }

        /// <summary>
        /// The native side returns a malloc'd array of activation objects, each holding one
        /// reference that is handed over to the managed wrapper.
        /// </summary>
        public static HResult MFEnumDeviceSources(IMFAttributes pAttributes, out IMFActivate[] pppSourceActivate, out int pcSourceActivate)
        {
            pppSourceActivate = null;
            var hr = EnumDeviceSources(pAttributes, out IntPtr array, out pcSourceActivate);
            if (hr != HResult.S_OK)
            {
                return hr;
            }
            pppSourceActivate = new IMFActivate[pcSourceActivate];
            for (int i = 0; i < pcSourceActivate; i++)
            {
                pppSourceActivate[i] = (IMFActivate)TakeObject(Marshal.ReadIntPtr(array, i * IntPtr.Size));
            }
            Marshal.FreeCoTaskMem(array);
            return hr;
        }

        /// <summary>
        /// A size attribute packs width in the high and height in the low 32 bits.
        /// </summary>
        public static HResult MFGetAttributeSize(IMFAttributes pAttributes, Guid guidKey, out int punWidth, out int punHeight)
        {
            var hr = pAttributes.GetUINT64(guidKey, out long packed);
            punWidth = (int)(packed >> 32);
            punHeight = (int)(packed & 0xFFFFFFFF);
            return hr;
        }

        /// <summary>
        /// A ratio attribute packs numerator in the high and denominator in the low 32 bits.
        /// </summary>
        public static HResult MFGetAttributeRatio(IMFAttributes pAttributes, Guid guidKey, out int punNumerator, out int punDenominator)
        {
            return MFGetAttributeSize(pAttributes, guidKey, out punNumerator, out punDenominator);
        }

        private static object TakeObject(IntPtr unknown)
        {
            object o = Marshal.GetObjectForIUnknown(unknown);
            Marshal.Release(unknown);
            return o;
        }
    }
}
