/*
 * Fixed settings for flashing a Columbus board over a serial port: timeouts, the number of pages
 * to erase, reset retries and the restart message, port names per model, line settings, and
 * bootloader byte codes.
 */
using System.IO.Ports;

namespace EldaTor.Columbus
{
    internal static class Constants
    {
        /// <summary>
        /// The timeout is in milliseconds, matching the 15000 that the comment below gives as 15s.
        /// </summary>
        public const double _constTimeout = 3000;
        public const int _constPagesToErase = 40;
        public const string _constMessageAfterRouterReset = "INF_SYS_RESTART";
        public const double _constWaitingForMessageAfterRouterResetTimeout = 15000; // 15s
        public const int _constResetRetry = 2;

        public const string _constCOM700 = "COM7";
        public const string _constOBSERVE_COM700 = "COM7";

        public const string _constCOM500 = "COM7";
        public const string _constOBSERVE_COM500 = "COM7";
        // COM3 / COM5 
        public const string _constCOM300 = "COM5";
        public const string _constOBSERVE_COM300 = "COM5";

        public const int _constBAUDRATE = 115200;
        public const int _constDATABITS = 8;
        /// <summary>
        /// Only the parity differs between the flashing port and the observe port, which uses none;
        /// the baud rate, data bits and stop bits are shared.
        /// </summary>
        public const Parity _constPARITY = Parity.Even;
        public const Parity _constPARITY_FOR_OBSERVE_INTERFACE = Parity.None;
        public const StopBits _constSTOPBITS= StopBits.One;

        /// <summary>
        /// Reply bytes with which the bootloader accepts or rejects a frame.
        /// </summary>
        public const byte _constACK = 0x79;
        public const byte _constNAK = 0x1F;

        public const byte _constSTM32_INIT_FRAME = 0x7F;
        public const byte _constERASE_CMD = 0x43;
        public const byte _constWRITE_FLASH_DATA_CMD = 0x31;
        public const byte _constVERIFY_FLASH_DATA_CMD = 0x11;
    }
}
