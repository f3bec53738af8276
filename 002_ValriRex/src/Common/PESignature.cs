/*
 * Checks whether a file carries a valid embedded Authenticode signature and, optionally, whether
 * its signing certificate has a given display name. VerifyEmbeddedSignature asks WinVerifyTrust
 * for the trust verdict, and calls VerifySigner only when that verdict passes and a signer name is
 * requested. VerifySigner opens the file's embedded PKCS #7 message with CryptQueryObject and
 * reads the first signer's issuer and serial number. It then finds the matching certificate in the
 * message's store and compares that certificate's simple display name with the name requested. The
 * interop structs mirror the native Crypt32 layouts that this lookup passes through.
 */
using System;
using System.Runtime.InteropServices;
using ValriRex.Common.Native;

namespace ValriRex.Common
{
    // ReSharper disable InconsistentNaming

    class PESignature
    {
        /// <summary>
        /// Returns both the certificate store and the signed message of the file through the ref
        /// handles. A handle that was not opened stays zero, and the cleanup in VerifySigner relies
        /// on that.
        /// </summary>
        [DllImport("Crypt32.dll", CharSet = CharSet.Auto)]
        private static extern bool CryptQueryObject(
            uint dwObjectType,
            string pvObject,
            uint dwExpectedContentTypeFlags,
            uint dwExpectedFormatTypeFlags,
            uint dwFlags,
            out uint pdwMsgAndCertEncodingType,
            out uint pdwContentType,
            out uint pdwFormatType,
            ref IntPtr phCertStore,
            ref IntPtr phMsg,
            IntPtr ppvContext);

        // dwExpectedContentTypeFlags
        private const uint CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED = 1 << 10;

        // dwExpectedFormatTypeFlags
        private const uint CERT_QUERY_FORMAT_FLAG_BINARY = 1 << 1;

        // dwObjectType
        private const uint CERT_QUERY_OBJECT_FILE = 1;
        private const uint CERT_QUERY_OBJECT_BLOB = 2;

        /// <summary>
        /// VerifySigner calls this twice. The first call passes a zero pointer to learn the size of
        /// the signer info; the second passes a buffer of that size.
        /// </summary>
        [DllImport("Crypt32.dll", CharSet = CharSet.Auto)]
        private static extern bool CryptMsgGetParam(
            IntPtr hCryptMsg,
            uint dwParamType,
            uint dwIndex,
            IntPtr pvData,
            out uint pcbData);

        // dwParamType
        private const uint CMSG_SIGNER_INFO_PARAM = 6;

        /// <summary>
        /// Sequential layout keeps the field order and sizes in step with the native structs, so
        /// fields must not be reordered. Private fields here only carry layout when data is copied
        /// through.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CRYPT_ATTRIBUTES
        {
            private uint cAttr;
            private IntPtr rgAttr;
        };
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            private string pszObjId;
            private CRYPT_BLOB Parameters;
        }


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CRYPT_BIT_BLOB
        {
            private uint cbData;
            private IntPtr pbData;
            private uint cUnusedBits;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CRYPT_BLOB
        {
            private uint cbData;
            private IntPtr pbData;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CERT_PUBLIC_KEY_INFO
        {
            CRYPT_ALGORITHM_IDENTIFIER Algorithm;
            CRYPT_BIT_BLOB PublicKey;
        }
        /// <summary>
        /// Serves only as the search key for CertFindCertificateInStore. With
        /// CERT_FIND_SUBJECT_CERT the store matches on Issuer and SerialNumber, so the other fields
        /// stay zeroed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CERT_INFO
        {
            public uint dwVersion;
            public CRYPT_BLOB SerialNumber;
            public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
            public CRYPT_BLOB Issuer;
            public FILETIME NotBefore;
            public FILETIME NotAfter;
            public CRYPT_BLOB Subject;
            public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
            public CRYPT_BIT_BLOB IssuerUniqueId;
            public CRYPT_BIT_BLOB SubjectUniqueId;
            public uint cExtension;
            public IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CRL_INFO
        {
            public uint dwVersion;
            public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
            public CRYPT_BLOB Issuer;
            public FILETIME ThisUpdate;
            public FILETIME NextUpdate;
            public uint cCRLEntry;
            public IntPtr rgCRLEntry;
            public uint cExtension;
            public IntPtr rgExtension;
        }

        /// <summary>
        /// Layout of the signer info returned by CryptMsgGetParam. Its blob fields point into the
        /// same unmanaged buffer, so that buffer stays allocated until the certificate lookup has
        /// used them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MSG_SIGNER_INFO
        {
            public uint dwVersion;
            public CRYPT_BLOB Issuer;
            public CRYPT_BLOB SerialNumber;
            public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
            public CRYPT_BLOB EncryptedHash;
            public CRYPT_ATTRIBUTES AuthAttrs;
            public CRYPT_ATTRIBUTES UnauthAttrs;
        }

        // dwMsgAndCertEncodingType
        private const uint X509_ASN_ENCODING = 1;
        /// <summary>
        /// Combined as 1 | 65536 = 65537 for the encoding argument of the certificate search.
        /// </summary>
        private const uint PKCS_7_ASN_ENCODING = 65536;


        /// <summary>
        /// Returns a certificate context that must be released with CertFreeCertificateContext, or
        /// zero when no certificate matches.
        /// </summary>
        [DllImport("Crypt32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CertFindCertificateInStore(
            IntPtr hCertStore,
            uint dwCertEncodingType,
            uint dwFindFlags,
            uint dwFindType,
            ref CERT_INFO pvFindPara,
            IntPtr pPrevCertContext);

        [DllImport("Crypt32.dll", CharSet = CharSet.Auto)]
        private static extern bool CertFreeCertificateContext(
            IntPtr pCertContext);

        [DllImport("Crypt32.dll", CharSet = CharSet.Auto)]
        private static extern bool CertCloseStore(
            IntPtr hCertStore,
            uint dwFlags);

        [DllImport("Crypt32.dll", CharSet = CharSet.Auto)]
        private static extern bool CryptMsgClose(
            IntPtr hCryptMsg);

        // dwFindType
        private const uint CERT_FIND_SUBJECT_CERT = (11 << 16);

        [DllImport("Crypt32.dll", CharSet = CharSet.Auto)]
        private static extern uint CertGetNameString(
            IntPtr pCertContext,
            uint dwType,
            uint dwFlags,
            IntPtr pvTypePara,
            out String pszNameString,
            uint cchNameString);

        /// <summary>
        /// VerifySigner uses this pointer overload. Called with a zero buffer and zero length, it
        /// returns the needed character count including the terminator; the second call fills a
        /// buffer the caller allocated.
        /// </summary>
        [DllImport("Crypt32.dll", CharSet = CharSet.Auto)]
        private static extern uint CertGetNameString(
            IntPtr pCertContext,
            uint dwType,
            uint dwFlags,
            IntPtr pvTypePara,
            IntPtr pszNameString,
            uint cchNameString);

        // dwType
        private const uint CERT_NAME_SIMPLE_DISPLAY_TYPE = 4;

        /// <summary>
        /// Returns true only if every step succeeds and the certificate's simple display name
        /// equals signer exactly, compared ordinally and case-sensitively. Any failed step leaves
        /// bSigner false and falls through to the shared cleanup.
        /// </summary>
        private static bool VerifySigner(string filename, string signer)
        {
            // Support verification of files that are embedded signed.
            var hStore = IntPtr.Zero;
            var hMsg = IntPtr.Zero;
            var pCertContext = IntPtr.Zero;

            var pSignerInfo = IntPtr.Zero;
            bool bSigner = false;
            uint encoding;
            uint objectType;
            uint contentType;
            uint formatType;
            uint signerInfoSize;

            // Accepts only embedded PKCS #7 signatures in binary form (flags 1 << 10 = 1024 and 1
            // << 1 = 2). For a file without such a signature the call returns false and nothing
            // else runs.
            var result = CryptQueryObject(CERT_QUERY_OBJECT_FILE,
                         filename,
                         CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED,
                         CERT_QUERY_FORMAT_FLAG_BINARY,
                         0,
                         out objectType,
                         out contentType,
                         out formatType,
                         ref hStore,
                         ref hMsg,
                         IntPtr.Zero);

            if (result)
            {
                // Size query: pSignerInfo is still zero here, so only signerInfoSize is filled in.
                result = CryptMsgGetParam(hMsg, CMSG_SIGNER_INFO_PARAM, 0, pSignerInfo, out signerInfoSize);
                if (result)
                {
                    pSignerInfo = Marshal.AllocHGlobal((int)signerInfoSize);
                    result = CryptMsgGetParam(hMsg, CMSG_SIGNER_INFO_PARAM, 0, pSignerInfo, out signerInfoSize);
                    if (result)
                    {
                        // Copies the header out of the buffer; the blob pointers inside it still
                        // reference the memory behind pSignerInfo.
                        MSG_SIGNER_INFO info = Marshal.PtrToStructure<MSG_SIGNER_INFO>(pSignerInfo);

                        CERT_INFO CertificateInfo;
                        CertificateInfo = new CERT_INFO();
                        CertificateInfo.Issuer = info.Issuer;
                        CertificateInfo.SerialNumber = info.SerialNumber;

                        encoding = X509_ASN_ENCODING | PKCS_7_ASN_ENCODING;

                        // CERT_FIND_SUBJECT_CERT (11 << 16 = 720896) finds the certificate by the
                        // issuer and serial number copied from the first signer.
                        pCertContext = CertFindCertificateInStore(hStore, encoding, 0, CERT_FIND_SUBJECT_CERT, ref CertificateInfo, IntPtr.Zero);

                        // The zero-length call returns the required character count. A result of 0
                        // skips the comparison, so the method returns false.
                        var chars = CertGetNameString(pCertContext, CERT_NAME_SIMPLE_DISPLAY_TYPE, 0, IntPtr.Zero, IntPtr.Zero, 0);
                        if (chars > 0)
                        {
                            // The buffer size is chars times the platform character size, for
                            // example 20 characters × 2 bytes = 40 bytes.
                            var namePtr = Marshal.AllocHGlobal((int)chars * Marshal.SystemDefaultCharSize);
                            CertGetNameString(pCertContext, CERT_NAME_SIMPLE_DISPLAY_TYPE, 0, IntPtr.Zero, namePtr, chars);
                            String certName = Marshal.PtrToStringAuto(namePtr);
                            Marshal.FreeHGlobal(namePtr);

                            bSigner = string.Equals(certName, signer);
                        }
                    }
                }
            }
            // Releases whatever was acquired. Every handle starts at zero, so this cleanup works
            // from any point of failure.
            if (pSignerInfo != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pSignerInfo);
            }
            if (pCertContext != IntPtr.Zero)
            {
                CertFreeCertificateContext(pCertContext);
            }
            if (hStore != IntPtr.Zero)
            {
                CertCloseStore(hStore, 0);
            }
            if (hMsg != IntPtr.Zero)
            {
                CryptMsgClose(hMsg);
            }
            return bSigner;
        }

        /// <summary>
        /// embedded signature verification
        /// </summary>
        /// <param name="filename">embedded file</param>
        /// <returns>true if file has valid signature</returns>
        public static bool VerifyEmbeddedSignature(string filename, string expectedSigner = null)
        {
            // The file info is copied to unmanaged memory because WinTrustData refers to it only
            // through pUnionInfo. The copy is freed after both WinVerifyTrust calls.
            Win32API.WinTrustFileInfo fileInfo = new Win32API.WinTrustFileInfo();
            fileInfo.cbStruct = (uint)Marshal.SizeOf(fileInfo);
            fileInfo.pcwszFilePath = filename;
            fileInfo.hFile = IntPtr.Zero;
            fileInfo.pgKnownSubject = IntPtr.Zero;
            IntPtr pFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
            Marshal.StructureToPtr(fileInfo, pFileInfo, false );

            Win32API.WinTrustData trustData = new Win32API.WinTrustData();
            trustData.cbStruct = (uint)Marshal.SizeOf(trustData);
            // No dialog is shown and revocation is not checked.
            trustData.dwUIChoice = Win32API.WTDUIChoice.None;
            trustData.dwUnionChoice = Win32API.WTDUnionChoice.File;
            trustData.fdwRevocationChecks = Win32API.WTDRevocation.None;
            trustData.dwStateAction = Win32API.WTDStateAction.VERIFY;
            trustData.pUnionInfo = pFileInfo;

            Guid verifyGUID = Win32API.WINTRUST_ACTION_GENERIC_VERIFY_V2;
            // A result of 0 means the signature verified as trusted. Any other value, printed in
            // hex, counts as not signed.
            uint result = Win32API.WinVerifyTrust(IntPtr.Zero, ref verifyGUID, ref trustData);
            Console.WriteLine($"{result:X8}");
            bool signed = (result == 0);
            // The CLOSE action releases the state that WinVerifyTrust kept from the VERIFY call;
            // its result is not used.
            trustData.dwStateAction = Win32API.WTDStateAction.CLOSE;
            result = Win32API.WinVerifyTrust(IntPtr.Zero, ref verifyGUID, ref trustData);
            Marshal.FreeHGlobal(pFileInfo);
            // The signer name check runs only on a trusted file with a non-empty expectedSigner. A
            // null or empty name skips it and keeps the trust verdict as the result.
            if (signed && !string.IsNullOrEmpty(expectedSigner))
            {
                signed = VerifySigner(filename, expectedSigner);
            }
            return signed;
        }

        // ReSharper restore InconsistentNaming
    }
}
