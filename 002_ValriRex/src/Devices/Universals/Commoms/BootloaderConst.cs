/*
 * Groups fixed internal values: a 10000 millisecond read timeout, a size of 65, id 0, single-byte
 * codes from 0xA0 to 0xAE, sizes 48 and 56, and public counts 20 and 4.
 */
namespace ValriRex.Devices.Universals.Commoms
{
    class BootloaderConst
    {
        internal const int READ_TIME_OUT = 10000;

        internal const int BUFFERS_SIZE = 65;

        internal const int BYTE_REPORT_ID = 0;

        internal const int BYTE_CONNECTED = 0xAE;

        internal const int BYTE_RESET = 0xAD;

        internal const int BYTE_PACKAGE = 0xA4;

        internal const int BYTE_UPDATE_APP_ROM = 0xA0;

        internal const int BYTE_RUN_APP_ROM = 0xAB;

        internal const int APP_ROM_HEADER_SIZE = 48;

        internal const int APP_ROM_BODY_SIZE = 56;

        public const int BOOTLOADER_RELOAD_STREAM_COUNT = 20;

        public const int BOOTLOADER_FIXED_CMD_COUNT = 4;
    }
}
