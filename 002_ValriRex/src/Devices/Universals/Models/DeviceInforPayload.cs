/*
 * Decodes a device information reply into identity, version and capability properties, reading
 * fixed offsets in the constructor. Multibyte values are little-endian: three 24-bit id parts from
 * bytes 2 to 10, then 16-bit vendor, product and version fields from bytes 31 to 48, with versions
 * turned into four hex digits. Single bytes from 49 onward become enums, flags and counts. Bytes
 * 11 to 30, 58 and 59 are not read.
 */
using ValriRex.Common.Devices;

namespace ValriRex.Devices.Universals.Models
{
    public sealed class DeviceInforPayload
    {
        public DeviceInforPayload(byte[] buffers)
        {
            Build(buffers);
        }

        public DeviceIdentity DeviceID { get; private set; }
        public string PrimaryBootloaderFirmwareVersion { get; private set; }
        public string SecondaryBootloaderFirmwareVersion { get; private set; }
        /// <summary>
        /// if primary firmware is damaged and couldn't boot to application run mode,VendorID will be changed from 03F0 to 045e
        /// </summary>
        public int VendorID { get; private set; }
        public int PrimaryBootloaderProductID { get; private set; }
        public int SecondaryBootloaderProductID { get; private set; }
        public int PrimaryProductID { get; private set; }
        public string PrimaryFirmwareVersion { get; private set; }
        public int SecondaryProductID { get; private set; }
        public string SecondaryFirmwareVersion { get; private set; }
        public HidSourceState SourceState { get; private set; }
        public DeviceModes CurrentMode { get; private set; }
        public ColorSkins ColorSKU { get; private set; }
        public CountryLayouts CountryLayout { get; private set; }
        public ProductCategories Category { get; private set; }
        public bool IsWirelessProduct { get; private set; }
        public int SupportedLeds { get; private set; }
        public McuVendors MCU { get; private set; }
        public byte SupportFeaturesA { get; private set; }
        public byte SupportFeaturesB { get; private set; }
        public byte TotalSupportKey { get; private set; }
        public byte TotalSupportKeyLayer { get; private set; }
        private void Build(byte[] buffers)
        {
            // Each part packs three bytes, low first: 0x01, 0x02, 0x03 give 0x030201.
            DeviceID = new DeviceIdentity
            {
                LowByte = buffers[2] | (buffers[3] << 8) | (buffers[4] << 16),
                MidByte = buffers[5] | (buffers[6] << 8) | (buffers[7] << 16),
                HighByte = buffers[8] | (buffers[9] << 8) | (buffers[10] << 16)
            };
            // X4 pads to four uppercase hex digits: bytes 0x05 then 0x01 give "0105".
            PrimaryBootloaderFirmwareVersion = (buffers[31] | (buffers[32] << 8)).ToString("X4");
            SecondaryBootloaderFirmwareVersion = (buffers[33] | (buffers[34] << 8)).ToString("X4");
            VendorID = buffers[35] | (buffers[36] << 8);
            PrimaryBootloaderProductID = buffers[37] | (buffers[38] << 8);
            SecondaryBootloaderProductID = buffers[39] | (buffers[40] << 8);

            PrimaryProductID = buffers[41] | (buffers[42] << 8);
            PrimaryFirmwareVersion =
                (buffers[43] | (buffers[44] << 8)).ToString("X4");
            SecondaryProductID = buffers[45] | (buffers[46] << 8);
            SecondaryFirmwareVersion =
                (buffers[47] | (buffers[48] << 8)).ToString("X4");
            // Enum casts take the byte as is; values with no named member still pass through.
            SourceState = (HidSourceState)buffers[49];
            CurrentMode = (DeviceModes)buffers[50];
            ColorSKU = (ColorSkins)buffers[51];
            CountryLayout = (CountryLayouts)buffers[52];
            // Bit 7 of byte 53 marks a wireless product and the low 7 bits give the category: 0x83
            // means wireless, category 3, while 0x03 means wired, category 3.
            if (buffers[53] >= 0x80)
            {
                IsWirelessProduct = true;
                Category = (ProductCategories)(buffers[53] - 0x80);
            }
            else
            {
                IsWirelessProduct = false;
                Category = (ProductCategories)buffers[53];
            }
            SupportedLeds = buffers[54];
            MCU = (McuVendors)buffers[55];
            SupportFeaturesA = buffers[56];
            SupportFeaturesB = buffers[57];

            // Bytes 60 and 61 are the highest offsets read, so the buffer must hold at least 62
            // bytes.
            TotalSupportKey = buffers[60];
            TotalSupportKeyLayer = buffers[61];
        }

    }
    /// <summary>
    /// Each property holds one 24-bit part, so the full id spans 72 bits across three ints.
    /// </summary>
    public class DeviceIdentity
    {
        public int LowByte { get; set; }
        public int MidByte { get; set; }
        public int HighByte { get; set; }

    }
}
