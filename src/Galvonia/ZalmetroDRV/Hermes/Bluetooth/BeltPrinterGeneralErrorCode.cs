/*
 * Belt printer error codes grouped by high byte: 0x00 request setup and unknown command, 0x01
 * module and communication, 0x02 remote device and security, 0x03 initialization, 0x04 search,
 * PIN, test buffer and job state, and 0x05 link loss.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BeltPrinterGeneralErrorCode
    {
        OMBT_WRONG_CONNECTION_DATA = 0x0001,

        OMBT_AUTH_MISSING = 0x0002,

        OMBT_INIT_MISSING = 0x0003,

        OMBT_UNKNOWN_COMMAND = 0x0004,

        /// <summary>
        /// OMBT_NO_ERROR is zero even though it is declared after 0x0001 to 0x0004, because
        /// declaration order does not change enum values.
        /// </summary>
        OMBT_NO_ERROR = 0x0000,

        OMBT_COMMUNICATION_ERROR = 0x0101,

        OMBT_MODULE_ERROR = 0x0102,

        OMBT_MODULE_POWERED_DOWN_NOT_POSSIBLE = 0x0103,

        OMBT_TTY_ERROR = 0x0104,

        OMBT_TRANSPONDER_DATA_ERROR = 0x0201,

        OMBT_NOREACH_OF_RDEV = 0x0202,

        OMBT_NO_OM_RDEV = 0x0203,

        OMBT_NO_SPP_RDEV = 0x0204,

        OMBT_NO_RFCOMM_RDEV = 0x0205,
        
        OMBT_SECURITY_ERROR = 0x0206,

        OMBT_SDAP_LINK_ERROR = 0x0207,

        OMBT_KEY_LINK_MEMORY_FULL = 0x0208,

        OMBT_INITIALIZATION_ERROR = 0x0301,

        OMBT_SEARCH_FRIENDLYNAME_ERROR = 0x0401,

        OMBT_PIN_ERROR = 0x0402,

        OMBT_TESTDATA_BUFFER_OVERFLOW = 0x0403,

        OMBT_PRINT_OUT_JOB_ACTIVE = 0x0404,
        
        OMBT_LINK_LOST = 0x0501,

        OMBT_REMOTE_DEV_NOT_CONNECTABLE = 0x0502,

        /// <summary>
        /// The 0xFC00 block covers printer data, undefined data and buffer overflow faults.
        /// </summary>
        OMBT_CPRINTER_DATA_ERROR = 0xFC00,

        OMBT_CPRINTER_UNDEFINED_DATA = 0xFC01,

        OMBT_CPRINTER_FLASH_OVERFLOW = 0xFC02,

        OMBT_CPRINTER_SOL_BUFFER_OVERFLOW = 0xFC03,

        /// <summary>
        /// Codes from 0x1010 form sub-blocks: bitmap at 0x101x, font at 0x103x, UTF-8 conversion at
        /// 0x105x and link release at 0x107x.
        /// </summary>
        OMBT_BITMAP_NOT_OPEN = 0x1010,

        OMBT_BITMAP_NOT_READ = 0x1011,

        OMBT_BITMAP_NOT_CLOSE = 0x1012,

        OMBT_BITMAP_NO_BITMAP = 0x1013,

        OMBT_BITMAP_TOO_WIDE = 0x1014,

        OMBT_BITMAP_TOO_HIGH = 0x1015,

        OMBT_BITMAP_WRONG_COLOR_DEPTH = 0x1016,
        
        OMBT_FONT_NOT_OPEN = 0x1030,

        OMBT_FONT_NOT_READ = 0x1031,

        OMBT_FONT_NOT_CLOSE = 0x1032,

        OMBT_FONT_NO_FONT = 0x1033,

        OMBT_UTF8_ASCII_UNKNOWN_CODEPAGE = 0x1050,

        OMBT_UTF8_ASCII_CONV_ERROR = 0x1051,

        OMBT_LONG_LINK_RELEASE_NOT_SUPP = 0x1070
    }
}
