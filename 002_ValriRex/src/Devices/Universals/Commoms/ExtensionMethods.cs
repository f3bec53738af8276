/*
 * Converts protocol enums to the bytes written to devices. A request report becomes one byte, and
 * a consumer key code becomes a pair: its own numeric value and a second byte from a fixed per-key
 * table.
 */
using System;
using ValriRex.Devices.Universals.Models.KeyAssigns;

namespace ValriRex.Devices.Universals.Commoms
{
    /// <summary>
    /// 本项目所有扩展方法，关于所有的类型转换都统一放到这
    /// </summary>
    public static class ExtensionMethods
    {
        public static byte ToByte(this RequestReports enumValue)
        {
            // Convert.ToByte on an enum uses its underlying value and throws OverflowException if
            // that lies outside 0 to 255.
            return Convert.ToByte(enumValue);
        }
        /// <summary>
        /// The second byte is 0x01 for Calculator, Mail, Computer and Media, 0x02 for Web, Search,
        /// Favorite, WebForward, WebBack and Refresh, and 0x00 for the rest; for example Mail gives
        /// (its code, 0x01). The (byte) cast keeps only the low 8 bits of the code.
        /// </summary>
        public static (byte, byte) ToBytes(this ConsumerKeyCodes consumerCode)
        {
            switch (consumerCode)
            {
                case ConsumerKeyCodes.Calculator: return ((byte)consumerCode, 0x01);
                case ConsumerKeyCodes.Web: return ((byte)consumerCode, 0x02);
                case ConsumerKeyCodes.MediaPlay: return ((byte)consumerCode, 0x00);
                case ConsumerKeyCodes.Search: return ((byte)consumerCode, 0x02);
                case ConsumerKeyCodes.Mail: return ((byte)consumerCode, 0x01);
                case ConsumerKeyCodes.VolumeAdd: return ((byte)consumerCode, 0x00);
                case ConsumerKeyCodes.VolumeMute: return ((byte)consumerCode, 0x00);
                case ConsumerKeyCodes.MediaStop: return ((byte)consumerCode, 0x00);
                case ConsumerKeyCodes.VolumeSub: return ((byte)consumerCode, 0x00);
                case ConsumerKeyCodes.Favorite: return ((byte)consumerCode, 0x02);
                case ConsumerKeyCodes.WebForward: return ((byte)consumerCode, 0x02);
                case ConsumerKeyCodes.WebBack: return ((byte)consumerCode, 0x02);
                case ConsumerKeyCodes.MediaPrev: return ((byte)consumerCode, 0x00);
                case ConsumerKeyCodes.MediaNext: return ((byte)consumerCode, 0x00);
                case ConsumerKeyCodes.Computer: return ((byte)consumerCode, 0x01);
                case ConsumerKeyCodes.Refresh: return ((byte)consumerCode, 0x02);
                case ConsumerKeyCodes.Media: return ((byte)consumerCode, 0x01);
                case ConsumerKeyCodes.Power: return ((byte)consumerCode, 0x00);
                case ConsumerKeyCodes.Sleep: return ((byte)consumerCode, 0x00);
                case ConsumerKeyCodes.Wakeup: return ((byte)consumerCode, 0x00);
                // Codes without a case of their own get 0x00, the same as the media, volume and
                // power keys.
                default: return ((byte)consumerCode, 0x00);
            }
        }
    }
}
