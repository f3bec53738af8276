/*
 * Static helpers for a device-configuration app: byte-order and fixed-point conversion between
 * numbers and byte buffers, parsing of USB device identifiers, checks on key assignments, and
 * lookups of app, OS and package paths and versions. Other helpers name copies, compare files,
 * resize images and decode zero-terminated strings. The only shared state is the cached app
 * version. SerializePersistObjects and DeserializePersistObjects must be used as a pair, because
 * the reader expects the count-then-items layout that the writer produces.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Windows.Foundation.Metadata;
using Windows.System.Profile;
using static Windows.Foundation.Metadata.ApiInformation;
using ValriRex.Devices;
using ValriRex.Common.Native;
using ValriRex.Model;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.ApplicationModel.Resources.Core;
using Windows.Storage;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using System.Runtime.InteropServices;

namespace ValriRex.Common {
    public class Utils {
        /// <summary>
        /// Cache for AppVersion, filled on the first successful read of the assembly's file version
        /// and reused after that.
        /// </summary>
        private static Version appVersion;


        /// <summary>
        /// Finds the first name that match reports as free: the base name itself, then "name (1)",
        /// "name (2)" and so on. For example, if "Profile" and "Profile (1)" are taken, the result
        /// is "Profile (2)".
        /// </summary>
        public static string GetIncreamentalName(string baseName, Func<string,bool> match) {
            if(!match(baseName))
            {
                return baseName;
            }else
            {
                string tmpName;
                // Tries at most 999999 suffixes, so a lookup that always reports a match still
                // ends.
                for(int i=1;i<1000000;++i)
                {
                    tmpName = string.Format("{0} ({1})", baseName, i);
                    if (!match(tmpName))
                    {
                        return tmpName;
                    }
                }
                // Every candidate was taken, so callers must handle an empty result.
                return string.Empty;
            }
        }
        /// <summary>
        /// Path the app runs from: the package install folder, or the process base directory if the
        /// package query throws.
        /// </summary>
        public static string InstalledLocation
        {
            get
            {
                try
                {
                    return Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
                }
                catch (Exception)
                {
                    return AppDomain.CurrentDomain.BaseDirectory;
                }
            }
        }
        /// <summary>
        /// Writable local data folder: the package's LocalFolder, or the process base directory if
        /// that query throws. The first character is then upper-cased when it is an ASCII letter.
        /// </summary>
        public static string LocalFolder
        {
            get
            {
                string path=string.Empty;
                try
                {
                     path= Windows.Storage.ApplicationData.Current.LocalFolder.Path;
                }
                catch (Exception)
                {
                    path= AppDomain.CurrentDomain.BaseDirectory;
                }

                // Only the first character is examined, which is expected to be a drive letter.
                // For example, "c:\data" becomes "C:\data".
                char driver = path.ToUpper()[0];
                String tail = path.Substring(1);
                // Defaults to the original first character, so a path that does not start with A–Z
                // (after upper-casing) comes back unchanged.
                String prefix = path.Substring(0, 1);
                switch(driver)
                {
                    case 'A':
                        prefix = "A";
                        break;
                    case 'B':
                        prefix = "B";
                        break;
                    case 'C':
                        prefix = "C";
                        break;
                    case 'D':
                        prefix = "D";
                        break;
                    case 'E':
                        prefix = "E";
                        break;
                    case 'F':
                        prefix = "F";
                        break;
                    case 'G':
                        prefix = "G";
                        break;
                    case 'H':
                        prefix = "H";
                        break;
                    case 'I':
                        prefix = "I";
                        break;
                    case 'J':
                        prefix = "J";
                        break;
                    case 'K':
                        prefix = "K";
                        break;
                    case 'L':
                        prefix = "L";
                        break;
                    case 'M':
                        prefix = "M";
                        break;
                    case 'N':
                        prefix = "N";
                        break;
                    case 'O':
                            prefix = "O";
                        break;
                    case 'P':
                        prefix = "P";
                        break;
                    case 'Q':
                        prefix = "Q";
                        break;
                    case 'R':
                        prefix = "R";
                        break;
                    case 'S':
                        prefix = "S";
                        break;
                    case 'T':
                        prefix = "T";
                        break;
                    case 'U':
                        prefix = "U";
                        break;
                    case 'V':
                        prefix = "V";
                        break;
                    case 'W':
                        prefix = "W";
                        break;
                    case 'X':
                        prefix = "X";
                        break;
                    case 'Y':
                        prefix = "Y";
                        break;
                    case 'Z':
                        prefix = "Z";
                        break;
                }
                return prefix + tail;
            }
        }
        /// <summary>
        /// Formats each byte as two upper-case hex digits separated by single spaces. For example,
        /// {0x01, 0xAB} gives "01 AB", and an empty array gives "".
        /// </summary>
        public static string BytesToHex(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            for(int i=0;i<buffer.Length;i++)
            {
                // Adds a separator before every byte except the first, so there is no leading or
                // trailing space.
                if (sb.Length > 0)
                    sb.Append(" ");
                sb.Append(string.Format("{0:X2}", buffer[i]));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Writes the 32-bit value big-endian into buffer[offset..offset+3], most significant byte
        /// first. For example, 0x12345678 becomes 12 34 56 78. The caller must supply four bytes of
        /// room.
        /// </summary>
        public static void ConvertIntBE2Bytes(int val,byte[] buffer,int offset)
        {
            byte x = (byte)(val & 0x000000FF);
            buffer[offset + 3] = x;
            x = (byte)((val >> 8) & 0x000000FF);
            buffer[offset+2] = x;
            x = (byte)((val >> 16) & 0x000000FF);
            buffer[offset + 1] = x;
            x = (byte)((val >> 24) & 0x000000FF);
            buffer[offset] = x;
        }
        /// <summary>
        /// Unsigned twin of ConvertIntBE2Bytes with the same big-endian layout.
        /// </summary>
        public static void ConvertUIntBE2Bytes(uint val, byte[] buffer, int offset)
        {
            byte x = (byte)(val & 0x000000FF);
            buffer[offset + 3] = x;
            x = (byte)((val >> 8) & 0x000000FF);
            buffer[offset + 2] = x;
            x = (byte)((val >> 16) & 0x000000FF);
            buffer[offset + 1] = x;
            x = (byte)((val >> 24) & 0x000000FF);
            buffer[offset] = x;
        }
        /// <summary>
        /// Writes only the low 16 bits big-endian into two bytes; any higher bits of val are
        /// dropped. For example, 0x1234 becomes 12 34.
        /// </summary>
        public static void ConvertShortBE2Bytes(int val, byte[] buffer, int offset)
        {
            byte x = (byte)(val & 0x000000FF);
            buffer[offset + 1] = x;
            x = (byte)((val >> 8) & 0x000000FF);
            buffer[offset] = x;
        }
        /// <summary>
        /// Little-endian counterpart of ConvertIntBE2Bytes: the least significant byte goes at
        /// offset. For example, 0x12345678 becomes 78 56 34 12. BytesToInt reads this layout back.
        /// </summary>
        public static void ConvertInt2Bytes(int val, byte[] buffer, int offset)
        {
            byte x = (byte)(val & 0x000000FF);
            buffer[offset] = x;
            x = (byte)((val >> 8) & 0x000000FF);
            buffer[offset+1] = x;
            x = (byte)((val >> 16) & 0x000000FF);
            buffer[offset + 2] = x;
            x = (byte)((val >> 24) & 0x000000FF);
            buffer[offset + 3] = x;
        }
        /// <summary>
        /// Unsigned little-endian writer, the inverse of BytesToUInt.
        /// </summary>
        public static void ConvertUInt2Bytes(uint val, byte[] buffer, int offset)
        {
            byte x = (byte)(val & 0x000000FF);
            buffer[offset] = x;
            x = (byte)((val >> 8) & 0x000000FF);
            buffer[offset + 1] = x;
            x = (byte)((val >> 16) & 0x000000FF);
            buffer[offset + 2] = x;
            x = (byte)((val >> 24) & 0x000000FF);
            buffer[offset + 3] = x;
        }
        /// <summary>
        /// Writes the low 16 bits little-endian, low byte first, and drops higher bits.
        /// </summary>
        public static void ConvertShort2Bytes(int val, byte[] buffer, int offset)
        {
            byte x = (byte)(val & 0x000000FF);
            buffer[offset] = x;
            x = (byte)((val >> 8) & 0x000000FF);
            buffer[offset + 1] = x;
        }

        /// <summary>
        /// Reads a signed big-endian 16-bit fixed-point value with 8 fraction bits. For example,
        /// bytes 01 80 give 0x0180 = 384, and 384 / 256 = 1.5.
        /// </summary>
        public static float Bytes2Q8_8Float(byte[] buffer, int offset)
        {
            return (float)(BytesToShortBE(buffer, offset) / Math.Pow(2, 8));
        }
        /// <summary>
        /// Reads a signed little-endian 32-bit value with 23 fraction bits. It is the inverse of
        /// ConvertQ8_23Float2Bytes.
        /// </summary>
        public static float Bytes2Q8_23Float(byte[] buffer, int offset)
        {
            return (float)(BytesToInt(buffer, offset) / Math.Pow(2, 23));
        }
        /// <summary>
        /// Scales by 2^23 and truncates toward zero, then stores little-endian. For example, 1.5
        /// becomes 12582912 = 0x00C00000, written as 00 00 C0 00.
        /// </summary>
        public static void ConvertQ8_23Float2Bytes(float val, byte[] buffer, int offset)
        {
            ConvertInt2Bytes((int)(val * Math.Pow(2, 23)), buffer, offset);
        }
        public static void ConvertQ8_23Float2Bytes(double val, byte[] buffer, int offset)
        {
            ConvertInt2Bytes((int)(val * Math.Pow(2, 23)), buffer, offset);
        }
        public static void ConvertQ8_23Float2Bytes(decimal val, byte[] buffer, int offset)
        {
            // Same encoding done in decimal arithmetic; the decimal-to-int cast throws
            // OverflowException when the scaled value is outside the int range.
            ConvertInt2Bytes((int)(val * ((decimal)Math.Pow(2, 23))), buffer, offset);
        }
        /// <summary>
        /// Unsigned big-endian 16-bit read: the first byte is the high byte.
        /// </summary>
        public static UInt16 BytesToUShortBE(byte[] buffer, int offset)
        {
            return (UInt16)(buffer[offset] << 8 |
            buffer[offset + 1]);
        }
        public static UInt16 BytesToUShort(byte[] buffer, int offset)
        {
            return (UInt16)(buffer[offset + 1] << 8 |
                            buffer[offset]);
        }
        /// <summary>
        /// Signed big-endian read; the cast to Int16 keeps the low 16 bits as two's complement. For
        /// example, FF 00 gives -256.
        /// </summary>
        public static Int16 BytesToShortBE(byte[] buffer, int offset)
        {
            return (Int16)(buffer[offset] << 8 |
            buffer[offset + 1]);
        }
        /// <summary>
        /// Signed little-endian read: the second byte is the high byte.
        /// </summary>
        public static Int16 BytesToShort(byte[] buffer, int offset)
        {
            return (Int16)(buffer[offset + 1] << 8 |
                            buffer[offset]);
        }
        /// <summary>
        /// Big-endian 32-bit read; a first byte of 0x80 or more gives a negative result.
        /// </summary>
        public static Int32 BytesToIntBE(byte[] buffer, int offset)
        {
            return buffer[offset] << 24 |
                   buffer[offset + 1] << 16 |
                   buffer[offset + 2] <<  8 |
                   buffer[offset + 3];
        }
        /// <summary>
        /// Little-endian 32-bit read, the inverse of ConvertInt2Bytes.
        /// </summary>
        public static Int32 BytesToInt(byte[] buffer, int offset)
        {
            return buffer[offset + 3] << 24 |
                   buffer[offset + 2] << 16 |
                   buffer[offset + 1] <<  8 |
                   buffer[offset];
        }
        /// <summary>
        /// Builds the big-endian value as an int, then reinterprets its bits as unsigned.
        /// </summary>
        public static UInt32 BytesToUIntBE(byte[] buffer, int offset)
        {
            return (UInt32)(buffer[offset] << 24 |
                   buffer[offset + 1] << 16 |
                   buffer[offset + 2] << 8 |
                   buffer[offset + 3]);
        }
        /// <summary>
        /// Little-endian 64-bit read. The top bytes are widened to long before shifting, because
        /// shifting an int by 32 or more would wrap around. The lowest three bytes fit in a
        /// positive int.
        /// </summary>
        public static Int64 BytesToLong(byte[] buffer, int offset)
        {
            return (long)buffer[offset + 7] << 56 |
                   (long)buffer[offset + 6] << 48 |
                   (long)buffer[offset + 5] << 40 |
                   (long)buffer[offset + 4] << 32 |
                   (long)buffer[offset + 3] << 24 |
                   buffer[offset + 2] << 16 |
                   buffer[offset + 1] << 8  |
                   buffer[offset];
        }
        /// <summary>
        /// Little-endian unsigned read, the inverse of ConvertUInt2Bytes.
        /// </summary>
        public static UInt32 BytesToUInt(byte[] buffer, int offset)
        {
            return (UInt32)(buffer[offset + 3] << 24 |
                   buffer[offset + 2] << 16 |
                   buffer[offset + 1] << 8 |
                   buffer[offset]);
        }
        /// <summary>
        /// Strips a trailing numbered suffix of the kind GetIncreamentalName adds. For example,
        /// "Profile ( 3 )" gives "Profile". A bare "(3)" is returned as is, because the name group
        /// needs at least one character.
        /// </summary>
        public static string GetBaseName(string name)
        {
            // The lazy name group stops at the last parenthesised number at the end of the line,
            // so only the final "(n)" is removed.
            Match m = Regex.Match(name, @"^(?'Name'.+?)\(\s*\d+\s*\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            if (m.Success)
            {
                return m.Groups["Name"].ToString().Trim();
            }
            else
            {
                return name;
            }
        }
        /// <summary>
        /// Decides whether an assignment carries usable data for its type. A null assignment, the
        /// Default type and any unlisted type are invalid. Disabled and FNKey are always valid. The
        /// other types need a non-zero code, a path, or an existing macro.
        /// </summary>
        public static bool IsValidKeyAssignment(KeyAssignment ass, List<Macro> macros)
        {
            if (ass == null)
                return false;
            switch (ass.AssignmentType)
            {
                case AssignmentType.Default:
                    return false;
                case AssignmentType.KeyboardFunction:
                    return ass.KeyboardFunction != 0;
                case AssignmentType.MouseFunction:
                    return ass.MouseFunction != 0;
                case AssignmentType.Multimedia:
                    return ass.Multimedia != 0;
                // Valid only if some macro in the list has an ID equal to MacroID; an empty or
                // null list falls through to false.
                case AssignmentType.Macro:
                    if (macros != null && macros.Count > 0)
                    {
                        foreach (Macro mm in macros)
                        {
                            if (mm.ID.Equals(ass.MacroID))
                            {
                                return true;
                            }
                        }
                    }
                    break;
                case AssignmentType.WindowsShortcut:
                    return ass.WindowsShortcut != 0;
                case AssignmentType.Open:
                    // A website target must also look like a host name or URL, with an optional
                    // http, https, ftp or ftps scheme, optional port and path characters.
                    if (ass.Open == OpenType.Website &&
                        !Regex.IsMatch(ass.Path, @"^((ht|f)tp(s?)\:\/\/)?[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&%\$#_]*)?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                    {
                        return false;
                    }
                    // An Open type of zero counts as no target chosen.
                    if (ass.Open == 0)
                    {
                        return false;
                    }
                    return !string.IsNullOrEmpty(ass.Path);
                case AssignmentType.Disabled:
                    return true;
                case AssignmentType.FNKey:
                    return true;
                case AssignmentType.FunctionLock:
                    return ass.Key != 0;
                    
            }
            return false;
        }
        /// <summary>
        /// Sets every byte of the buffer to zero in place.
        /// </summary>
        public static void ZeroBuffer(byte[] buffer)
        {
            for(var i=0;i<buffer.Length;i++)
            {
                buffer[i] = 0;
            }
        }
        /// <summary>
        /// Writes the element count as an Int32, then each element's own serialized form. The list
        /// is locked so the count and the items written agree.
        /// </summary>
        public static void SerializePersistObjects<T>(IList<T> lists, BinaryWriter writer) where T:IPersistObject
        {
            lock (lists)
            {
                writer.Write(lists.Count);
                foreach (var ddo in lists)
                {
                    ddo.Serialize(writer);
                }
            }
        }
        /// <summary>
        /// Reads the count written by SerializePersistObjects, then creates, deserializes and adds
        /// that many elements. The version is passed to each element so it can read older layouts.
        /// </summary>
        public static void DeserializePersistObjects<T>(ICollection<T> list, BinaryReader reader,int version) where T : IPersistObject
        {
            lock (list)
            {
                int count = reader.ReadInt32();
                //获取类型T的无参数构造函数
                ConstructorInfo[] cs = typeof(T).GetConstructors();
                // The first public constructor is used; its parameter array is handed to Invoke as
                // the argument list. With a parameterless constructor that array is empty, so no
                // arguments are passed.
                ParameterInfo[] pss = cs[0].GetParameters();
                for (int i = 0; i < count; i++)
                {
                    ConstructorInfo c = cs[0];
                    object[] paramss = pss;
                    T ddo = (T)c.Invoke(paramss);
                    ddo.Deserialize(reader, version);
                    list.Add(ddo);
                }
            }
        }
        /// <summary>
        /// Reads the file version of the executing assembly once and caches it. If that read
        /// throws, a fixed fallback is returned without being cached, so the next access tries
        /// again.
        /// </summary>
        public static Version AppVersion
        {
            get
            {
                if (appVersion == null)
                {
                    try
                    {
                        appVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                    }
                    catch(Exception)
                    {
                        return new Version(2,1,0,0);
                    }
                }
                return appVersion;
            }
        }
        /// <summary>
        /// DeviceFamilyVersion is a decimal string of a 64-bit number packing four 16-bit fields:
        /// major, minor, build and revision, from the high bits down. For example,
        /// 0x0001000200030004 gives 1.2.3.4.
        /// </summary>
        public static Version OSVersion
        {
            get
            {
                ulong v = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
                ulong major = (v & 0xFFFF000000000000L) >> 48;
                ulong minor = (v & 0x0000FFFF00000000L) >> 32;
                ulong build = (v & 0x00000000FFFF0000L) >> 16;
                ulong revision = (v & 0x000000000000FFFFL);
                return new Version((int)major, (int)minor, (int)build, (int)revision);
            }
        }
        /// <summary>
        /// Maps the highest UniversalApiContract major version present to a release label. The
        /// checks run from the newest down, so the first match wins. If no contract version is
        /// present, the result is "Unknown".
        /// </summary>
        public static string OSProductVersion
        {
            get
            {
                if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 16)){
                    return "23H1";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 15)){
                    return "22H2";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 14)){
                    return "22H1";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 13)){
                    return "21H2";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 12)){
                    return "21H1";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 11)){
                    return "20H2";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 10)){
                    return "2004";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 9)){
                    return "1909";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 8)){
                    return "1903";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 7)){
                    return "1809";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 6)){
                    return "1803";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 5)){
                    return "1709";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 4)){
                    return "1703";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 3)){
                    return "1607";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 2)){
                    return "1511";
                }
                else if (IsApiContractPresent("Windows.Foundation.UniversalApiContract", 1)){
                    return "1507";
                }
                return "Unknown";
            }
        }
        /// <summary>
        /// Pulls the hex vendor and product IDs out of a device ID. For example,
        /// "USB\VID_1A2B&amp;PID_3C4D\..." gives 0x1A2B and 0x3C4D. Both outputs are 0 when there
        /// is no match. A hex run above 0xFFFF makes UInt16.Parse throw.
        /// </summary>
        public static bool ParseVIDPID(string deviceId,out ushort vid,out ushort pid)
        {
            string reg = @"VID_(?<VID>[0-9a-fA-F]+)&PID_(?<PID>[0-9a-fA-F]+)";
            Match m = Regex.Match(deviceId,reg, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            vid = 0;
            pid = 0;
            if (m.Success)
            {
                vid = UInt16.Parse(m.Groups["VID"].ToString(), System.Globalization.NumberStyles.HexNumber);
                pid = UInt16.Parse(m.Groups["PID"].ToString(), System.Globalization.NumberStyles.HexNumber);
            }
            return m.Success;
        }
        /// <summary>
        /// Matches an endpoint ID of the form "intcusbwave" plus six or seven letters and "_", then
        /// 16 hex digits, "_" and one hex digit. The second and third groups of four hex digits are
        /// returned as raw strings for the VID and PID; they are not parsed.
        /// </summary>
        public static bool ParseVIDPIDFromIntelDriverEndpointID(string endpointId , out string vid, out string pid)
        {
            string reg = @"intcusbwave[a-zA-Z]{6,7}_[0-9a-fA-F]{4}(?<VID>[0-9a-fA-F]{4})(?<PID>[0-9a-fA-F]{4})[0-9a-fA-F]{4}_[0-9a-fA-F]{1}";
            Match m = Regex.Match(endpointId, reg, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            vid = string.Empty;
            pid = string.Empty;
            if (m.Success)
            {
                vid = m.Groups["VID"].ToString();
                pid = m.Groups["PID"].ToString();
            }
            return m.Success;
        }
        /// <summary>
        /// Like ParseVIDPID, and also captures the first brace-wrapped hex-and-dash ID after the
        /// PID, braces included. The lazy ".+?" needs at least one character between the PID and
        /// the brace.
        /// </summary>
        public static bool ParseVIDPIDGUID(string deviceId, out ushort vid, out ushort pid,out string guid)
        {
            string reg = @"VID_(?<VID>[0-9a-fA-F]+)&PID_(?<PID>[0-9a-fA-F]+).+?(?<ID>\{[0-9a-f\-]+\})";
            Match m = Regex.Match(deviceId, reg, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            vid = 0;
            pid = 0;
            guid = string.Empty;
            if (m.Success)
            {
                vid = UInt16.Parse(m.Groups["VID"].ToString(), System.Globalization.NumberStyles.HexNumber);
                pid = UInt16.Parse(m.Groups["PID"].ToString(), System.Globalization.NumberStyles.HexNumber);
                guid=m.Groups["ID"].ToString();
            }
            return m.Success;
        }
        /// <summary>
        /// True if any pattern matches the text ignoring case; false for no patterns or no match.
        /// </summary>
        public static bool IsCultureInvariantMatch(string text, params string[] patterns)
        {
            if (patterns.Length == 0)
                return false;
            foreach(string pattern in patterns)
            {
                if (Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Runs the action n times; zero or a negative n runs it not at all.
        /// </summary>
        public static void For(int n,Action action)
        {
            for (int i = 0; i < n; i++)
            {
                action();
            }
        }
        /// <summary>
        /// Byte-for-byte equality of two files. The result is false if either file is missing, the
        /// lengths differ, any byte differs, or reading throws.
        /// </summary>
        public static bool CompareFiles(string filename1, string filename2)
        {
            FileInfo fi1, fi2;
            fi1 = new FileInfo(filename1);
            fi2 = new FileInfo(filename2);
            if ((fi1.Exists == false) || (fi2.Exists == false))
                return false;

            // The length check lets files of different sizes fail without being opened.
            if (fi1.Length != fi2.Length)//首先判断文件长度
                return false;
            else
            {  //长度相等时进行二进制文件比较
                try
                {
                    using (System.IO.FileStream fs1 = System.IO.File.OpenRead(filename1))
                    {
                        using (System.IO.FileStream fs2 = System.IO.File.OpenRead(filename2))
                        {
                            // The lengths were already found equal, so reading fi1.Length bytes
                            // from each stream covers both files completely.
                            for (int i = 0; i < fi1.Length; i++)
                            {
                                int f1i, f2i;
                                f1i = fs1.ReadByte();
                                f2i = fs2.ReadByte();
                                if (f1i != f2i)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    return true;
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        /// <summary>
        /// Reads the four hex digits of the value as if they were decimal digits. For example,
        /// 0x0123 gives "0123", which parses to 123. A value with letter digits, such as 0x012A,
        /// fails to parse and gives 0.
        /// </summary>
        public static ushort HexVersion2DecimalVersion(ushort version)
        {
            ushort v;
            ushort.TryParse(version.ToString("X4"), out v);
            return v;
        }
        /// <summary>
        /// Looks up key in the "Resources" subtree using the language from Settings rather than the
        /// system default. It returns the key itself when no candidate exists or the lookup throws.
        /// </summary>
        public static string GetResourceString(string key)
        {
            try
            {
                var mainResourceMap = ResourceManager.Current.MainResourceMap.GetSubtree("Resources");
                var context = Windows.ApplicationModel.Resources.Core.ResourceContext.GetForViewIndependentUse();
                context.QualifierValues["Language"] = Settings.Instance.Language;
                var rs = "";
                ResourceCandidate rc = mainResourceMap.GetValue(key, context);
                if (rc != null)
                    rs = rc.ValueAsString;
                else
                    rs = key;
                return rs;
            }
            catch (Exception)
            {
                return key;
            }
        }
        /// <summary>
        /// Scales the image to cover width x height while keeping its aspect ratio, then crops the
        /// centre to exactly that size. The result is written to path in the source's format. It
        /// returns false for an empty image or on any exception.
        /// </summary>
        public static async Task<bool> ResizeImageToPath( IRandomAccessStream stream,int width, int height, string path)
        {
            try
            {
                var decoder = await BitmapDecoder.CreateAsync(stream);
                if (decoder.PixelHeight == 0 || decoder.PixelWidth == 0)
                {
                    return false;
                }
                int w = (int)decoder.PixelWidth;
                int h = (int)decoder.PixelHeight;
                // Dividing by the smaller of the two ratios makes one side equal to its target and
                // the other at least as large, so the crop never goes outside the image. For
                // example, 400x200 into 100x100 gives wscale 4 and hscale 2, so the image is
                // scaled to 200x100 and cropped at X=50, Y=0.
                double wscale = (double)(decoder.PixelWidth) / (double)width;
                double hscale = (double)(decoder.PixelHeight) / (double)height;
                if (wscale > hscale)
                {
                    w = (int)(decoder.PixelWidth / hscale);
                    h = (int)(decoder.PixelHeight / hscale);
                }
                else
                {
                    w = (int)(decoder.PixelWidth / wscale);
                    h = (int)(decoder.PixelHeight / wscale);
                }
                using (FileStream outStream = File.OpenWrite(path))
                {
                    using (InMemoryRandomAccessStream memStream = new InMemoryRandomAccessStream())
                    {
                        // A transcoding encoder keeps the decoder's format and applies the scale
                        // first, then the bounds, which are in scaled pixels.
                        BitmapEncoder encoder = await BitmapEncoder.CreateForTranscodingAsync(memStream, decoder);
                        encoder.BitmapTransform.ScaledHeight = (uint)h;
                        encoder.BitmapTransform.ScaledWidth = (uint)w;
                        BitmapBounds bounds = new BitmapBounds() { X = (uint)((w - width) / 2), Y = (uint)((h - height) / 2), Width = (uint)width, Height = (uint)height };
                        encoder.BitmapTransform.Bounds = bounds;
                        await encoder.FlushAsync();
                        // The encoder wrote to the memory stream and left its position at the end,
                        // so it must be rewound before the bytes are copied out.
                        memStream.Seek(0);
                        byte[] buffer = new byte[memStream.Size];
                        await memStream.ReadAsync(buffer.AsBuffer(), (uint)memStream.Size, Windows.Storage.Streams.InputStreamOptions.None);
                        outStream.Write(buffer, 0, buffer.Length);
                        outStream.Flush();
                        buffer = null;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool IsUniversalDevice(SelviTecDeviceModel model)
        {
            // Depends on the enum's declaration order. Every model at or after
            // UniversalMousePulsefireHaste2 counts as universal, so models that are not universal
            // must be declared before it.
            return model >= SelviTecDeviceModel.UniversalMousePulsefireHaste2;
        }
        /// <summary>
        /// Only mouse devices count; the same left or right key code on another device type gives
        /// false.
        /// </summary>
        public static bool IsMouseLeftOrRightButton(SelviTecDevice device, KeyCode key)
        {
            return (device is SelviTecMouseDevice) && (key == KeyCode.MouseButtonLeft || key == KeyCode.MouseButtonRight);
        }

        /// <summary>
        /// Swaps Left and Right; any other function throws ArgumentException.
        /// </summary>
        public static MouseFunctionType ReverseMouseTarget(MouseFunctionType mouseFuntion)
        {
            if(mouseFuntion == MouseFunctionType.Left)
            {
                return MouseFunctionType.Right;
            }
            else if(mouseFuntion == MouseFunctionType.Right)
            {
                return MouseFunctionType.Left;
            }
            else
            {
                throw new ArgumentException(string.Format("Not support {0} to reverse", mouseFuntion));
            }
        }
        /// <summary>
        /// Swaps the left and right mouse button key codes; any other key throws ArgumentException.
        /// </summary>
        public static KeyCode ReverseMouseKeyCode(KeyCode currnetKeyCode)
        {
            if (currnetKeyCode == KeyCode.MouseButtonLeft)
            {
                return KeyCode.MouseButtonRight;
            }
            else if (currnetKeyCode == KeyCode.MouseButtonRight)
            {
                return KeyCode.MouseButtonLeft;
            }
            else
            {
                throw new ArgumentException(string.Format("Not support {0} to reverse", currnetKeyCode));
            }
        }
        /// <summary>
        /// The value seen most often; of values seen equally often, the one that got there first.
        /// </summary>
        public static T GetFrequentNumber<T>(IEnumerable<T> values)
        {
            // Counts are kept per value. The leader changes only when a count strictly exceeds the
            // best so far, so a later value that only ties does not replace it. For example, 2, 3,
            // 3, 2 gives 3. An empty sequence gives default(T).
            var counts = new Dictionary<T, int>();
            T frequent = default(T);
            int most = 0;
            foreach (var value in values)
            {
                counts.TryGetValue(value, out int count);
                counts[value] = ++count;
                if (count > most)
                {
                    frequent = value;
                    most = count;
                }
            }
            return frequent;
        }

        /// <summary>
        /// Gets the full executable path of a process by ID with limited query rights. It returns
        /// an empty string if the process cannot be opened or the query fails.
        /// </summary>
        public static string GetProcessName(int processId)
        {
            const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
            // Capacity of the buffer in characters; it is passed by reference as the size in and
            // the written length out.
            int maxPath = 1024;
            StringBuilder buffer = new StringBuilder(maxPath);
            IntPtr hprocess = Win32API.OpenProcess(
                PROCESS_QUERY_LIMITED_INFORMATION,
                false, processId);
            if (hprocess == IntPtr.Zero || !Win32API.QueryFullProcessImageName(hprocess,0,buffer
                ,ref maxPath))
            {
                // The handle is closed on the failure path too, whenever OpenProcess succeeded.
                if (hprocess != IntPtr.Zero)
                    Win32API.CloseHandle(hprocess);
                return string.Empty;
            }
            Win32API.CloseHandle(hprocess);
            return buffer.ToString();
        }
        /// <summary>
        /// Guesses the encoding of a zero-terminated byte string from its second byte. A non-zero
        /// second byte means single-byte text, read up to the first 0. A zero second byte means
        /// UTF-16LE, read up to the first 00 00 pair. For example, 41 42 00 gives "AB", and 41 00
        /// 42 00 00 00 also gives "AB". Without a terminator the result is an empty string.
        /// </summary>
        public static string GetUniversalString(byte[] unicodeBuffer)
        {
            List<byte> buffer = new List<byte>();
            if (unicodeBuffer[1] != 0)
            {
                for (int x = 0; x < unicodeBuffer.Length; ++x)
                {
                    if (unicodeBuffer[x] == 0)
                    {
                        return Encoding.UTF8.GetString(buffer.ToArray());
                    }
                    buffer.Add(unicodeBuffer[x]);
                }
            }
            else
            {
                for (int x = 0; x < unicodeBuffer.Length / 2; ++x)
                {
                    if (unicodeBuffer[x * 2] == 0 && unicodeBuffer[x * 2 + 1] == 0)
                    {
                        return Encoding.Unicode.GetString(buffer.ToArray());
                    }
                    buffer.Add(unicodeBuffer[x * 2]);
                    buffer.Add(unicodeBuffer[x * 2+1]);
                }
            }
            return string.Empty;
        }
    }
    /// <summary>
    /// Looks up a type by name with Type.GetType, which gives null when the name cannot be
    /// resolved.
    /// </summary>
    public static class TypeResolver
    {
        public static Type GetType(string name)
        {
            return Type.GetType(name);
        }
    }
}
