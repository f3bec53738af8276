/*
 * Media Foundation helpers for webcams. They find a video capture source whose symbolic link
 * contains a pattern, list that source's capture formats as VideoFormat entries, and map the three
 * supported FourCC codes (MJPG, NV12, YUY2) to and from their subtype GUIDs. GetDeviceMediaSource
 * yields the IMFMediaSource that EnumerateCaptureFormats then reads. Both report failure by
 * returning S_FALSE rather than throwing. FourccToGuid and GuidToFourcc are inverses for those
 * three codes and map anything else to an empty value.
 */
using System;
using System.Collections.Generic;
using MediaFoundation;
using MediaFoundation.Misc;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.UVC
{
    class Utils
    {
        /// <summary>
        /// Returns true only for exactly S_OK, so any other code, including success codes such as
        /// S_FALSE, counts as failure.
        /// </summary>
        public static bool CheckHResult(HResult hResult, string errorMsg)
        {
            if (hResult != HResult.S_OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Enumerates video capture devices and activates the one whose upper-cased symbolic link
        /// contains devicePattern, so the pattern must be upper case to match anything. It returns
        /// S_OK even when nothing matches, leaving mFMediaSource null, so callers must test the out
        /// value as well as the result.
        /// </summary>
        public static HResult GetDeviceMediaSource(string devicePattern, out IMFMediaSource mFMediaSource)
        {
            IMFAttributes mFAttributes;
            IMFActivate[] mFActivates;
            int count = 0;
            mFMediaSource = null;

            // The attribute store limits enumeration to video capture sources. If any setup step
            // fails, the call ends with S_FALSE.
            if (!CheckHResult(MFExtern.MFCreateAttributes(out mFAttributes, 1), "MFCreateAttributes error")) return HResult.S_FALSE;
            if (!CheckHResult(mFAttributes.SetGUID(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE, CLSID.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_GUID), "mFAttributes.SetGUID")) return HResult.S_FALSE;
            if (!CheckHResult(MFExtern.MFEnumDeviceSources(mFAttributes, out mFActivates, out count), "MFEnumDeviceSources")) return HResult.S_FALSE;

            for (int i = 0; i < count; i++)
            {
                if (!CheckHResult(mFActivates[i].GetAllocatedString(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK, out string symLink, out int length), "mFActivates[i].GetAllocatedString")) return HResult.S_FALSE;

                symLink = symLink.ToUpperInvariant();
                if (symLink.Contains(devicePattern))
                {
                    // The loop keeps going after a match, so when several devices match, the last
                    // one activated is the one returned. A failed activation, or an object that is
                    // not a media source, leaves null through the as cast.
                    mFActivates[i].ActivateObject(typeof(IMFMediaSource).GUID, out var objectResult);
                    mFMediaSource = objectResult as IMFMediaSource;
                }
            }
            return HResult.S_OK;
        }

        /// <summary>
        /// Reads the media types of the source's first stream (index 0) and turns each into a
        /// VideoFormat holding width, height, frame rate and subtype GUID, printing one console
        /// line per type. NV12 types are skipped unless isExcludeNV12 is false. When any call
        /// fails, it releases what it has acquired and returns S_FALSE, and videoFormats keeps the
        /// entries added before the failure.
        /// </summary>
        public static HResult EnumerateCaptureFormats(IMFMediaSource imfSource, out List<WebcamModel.VideoFormat> videoFormats, bool isExcludeNV12 = true)
        {
            HResult hr = HResult.S_OK;

            videoFormats = new List<WebcamModel.VideoFormat>();

            IMFPresentationDescriptor mPresentationDescriptor;
            

            hr = imfSource.CreatePresentationDescriptor(out mPresentationDescriptor);
            if (!COMBase.Succeeded(hr))
            {
                COMBase.SafeRelease(mPresentationDescriptor);
                Logger.WriteLine("MFCreateAttributes error");

                return HResult.S_FALSE;
            }

            IMFStreamDescriptor mStreamDescriptor;
            bool fSelected;
            hr = mPresentationDescriptor.GetStreamDescriptorByIndex(0, out fSelected, out mStreamDescriptor);
            if (!COMBase.Succeeded(hr))
            {
                COMBase.SafeRelease(mStreamDescriptor);
                COMBase.SafeRelease(mPresentationDescriptor);
                Logger.WriteLine("GetStreamDescriptorByIndex error");
                return HResult.S_FALSE;
            }

            IMFMediaTypeHandler mediaTypeHandler;
            hr = mStreamDescriptor.GetMediaTypeHandler(out mediaTypeHandler);
            if (!COMBase.Succeeded(hr))
            {
                COMBase.SafeRelease(mediaTypeHandler);
                COMBase.SafeRelease(mStreamDescriptor);
                COMBase.SafeRelease(mPresentationDescriptor);
                Logger.WriteLine("GetMediaTypeHandler error");
                return HResult.S_FALSE;
            }

            int typeCount;
            hr = mediaTypeHandler.GetMediaTypeCount(out typeCount);
            if (!COMBase.Succeeded(hr))
            {
                COMBase.SafeRelease(mediaTypeHandler);
                COMBase.SafeRelease(mStreamDescriptor);
                COMBase.SafeRelease(mPresentationDescriptor);
                Logger.WriteLine("GetMediaTypeCount error");
                return HResult.S_FALSE;
            }

            for (int typeIndex = 0; typeIndex < typeCount; typeIndex++)
            {
                IMFMediaType pMediaType;
                hr = mediaTypeHandler.GetMediaTypeByIndex(typeIndex, out pMediaType);

                if (!COMBase.Succeeded(hr))
                {
                    COMBase.SafeRelease(mediaTypeHandler);
                    COMBase.SafeRelease(mStreamDescriptor);
                    COMBase.SafeRelease(mPresentationDescriptor);
                    return HResult.S_FALSE;
                }

                // Get resolution of this type
                int width, height;
                hr = MFExtern.MFGetAttributeSize(pMediaType, MFAttributesClsid.MF_MT_FRAME_SIZE, out width, out height);
                if (!COMBase.Succeeded(hr))
                {
                    COMBase.SafeRelease(mediaTypeHandler);
                    COMBase.SafeRelease(mStreamDescriptor);
                    COMBase.SafeRelease(mPresentationDescriptor);
                    COMBase.SafeRelease(pMediaType);
                    return HResult.S_FALSE;
                }

                Console.Write(string.Format("Width: {0}, Height: {1} ", width, height));

                Guid subtype = Guid.Empty;
                hr = pMediaType.GetGUID(MFAttributesClsid.MF_MT_SUBTYPE, out subtype);
                if (!COMBase.Succeeded(hr))
                {
                    COMBase.SafeRelease(mediaTypeHandler);
                    COMBase.SafeRelease(mStreamDescriptor);
                    COMBase.SafeRelease(mPresentationDescriptor);
                    COMBase.SafeRelease(pMediaType);
                    return HResult.S_FALSE;
                }

                // Get the codec
                string codec = "??";
                // Subtypes other than the three known ones are still added, with the printed codec
                // left as ?? and the raw subtype GUID stored.
                if (subtype == MFMediaType.MJPG)
                {
                    codec = "MJPEG";
                }
                else if (subtype == MFMediaType.NV12)
                {
                    if (isExcludeNV12)
                    {
                        // Released here because continue skips the release at the end of the loop
                        // body.
                        COMBase.SafeRelease(pMediaType);
                        continue;
                    }

                    codec = "NV12";
                }
                else if (subtype == MFMediaType.YUY2)
                {
                    codec = "YUY2";
                }
                Console.Write("Codec: " + codec + " ");

                // Get the frame rate
                int numerator, denominator;
                hr = MFExtern.MFGetAttributeRatio(pMediaType, MFAttributesClsid.MF_MT_FRAME_RATE, out numerator, out denominator);
                if (!COMBase.Succeeded(hr))
                {
                    COMBase.SafeRelease(mediaTypeHandler);
                    COMBase.SafeRelease(mStreamDescriptor);
                    COMBase.SafeRelease(mPresentationDescriptor);
                    COMBase.SafeRelease(pMediaType);
                    return HResult.S_FALSE;
                }
                // The frame rate arrives as a ratio, so 30000/1001 gives about 29.97. Because this
                // is float division, a zero denominator produces infinity or NaN rather than an
                // exception.
                float frameRate = ((float)numerator) / ((float)denominator);
                Console.WriteLine(string.Format("Frame rate: {0}", frameRate));

                videoFormats.Add(new WebcamModel.VideoFormat(width, height, frameRate, subtype));

                COMBase.SafeRelease(pMediaType);
            }

            COMBase.SafeRelease(mPresentationDescriptor);
            COMBase.SafeRelease(mStreamDescriptor);
            COMBase.SafeRelease(mediaTypeHandler);

            return HResult.S_OK;
        }

        /// <summary>
        /// Matches exact upper-case codes only, so "mjpg" or any other string yields Guid.Empty.
        /// </summary>
        public static Guid FourccToGuid(string fourcc)
        {
            switch (fourcc)
            {
                case "MJPG": return MFMediaType.MJPG;
                case "NV12": return MFMediaType.NV12;
                case "YUY2": return MFMediaType.YUY2;
                default: return Guid.Empty;
            }
        }

        /// <summary>
        /// Inverse of FourccToGuid. An unrecognised GUID gives an empty array instead of a
        /// four-character code.
        /// </summary>
        public static char[] GuidToFourcc(Guid guid)
        {
            if (guid == MFMediaType.MJPG)
            {
                return new char[] { 'M', 'J', 'P', 'G' };
            }
            else if (guid == MFMediaType.NV12)
            {
                return new char[] { 'N', 'V', '1', '2' };
            }
            else if (guid == MFMediaType.YUY2)
            {
                return new char[] { 'Y', 'U', 'Y', '2' };
            }

            return new char[] { };
        }
    }
}
