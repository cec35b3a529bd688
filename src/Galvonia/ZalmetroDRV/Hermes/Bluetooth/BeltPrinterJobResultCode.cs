/*
 * Print job result codes. OKAY is 0xAAFF, two small codes cover a missing printer and user abort,
 * and printer faults run from 0xFE01 to 0xFE08, with 0xFE10 for no response.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BeltPrinterJobResultCode
    {
        OKAY = 0xAAFF,

        PRINTER_NOT_FOUND = 0x01,

        USER_ABORTED = 0x02,

        PRINTER_COVER_OPEN = 0xFE01,

        OUT_OF_PAPER = 0xFE02,

        START_MARKER_OF_PAPER_NOT_FOUND = 0xFE03,

        THERMAL_HEAD_TEMPERATURE_ABNORMAL = 0xFE04,

        MEMORY_ERROR = 0xFE05,

        LOW_BATTERY = 0xFE06,

        GENERAL_ERROR = 0xFE07,

        MCU_ERROR = 0xFE08,

        NO_RESPONSE = 0xFE10
    }
}
